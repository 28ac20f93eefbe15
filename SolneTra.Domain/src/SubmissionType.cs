/*
 * The kinds of submission; only VatPeriod is defined.
 */
namespace SolneTra.Domain
{
    public enum SubmissionType
    {
        VatPeriod
    }
}
