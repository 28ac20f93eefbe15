/*
 * Outcome of a submission; None has value 0, so it is the default.
 */
namespace SolneTra.Domain.Models
{
    public enum SubmissionStatus
    {
        None,
        Accepted,
        Rejected
    }
}
