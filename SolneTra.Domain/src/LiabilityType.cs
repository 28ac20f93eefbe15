/*
 * The kinds of liability recorded; only VAT is defined.
 */
namespace SolneTra.Domain
{
    public enum LiabilityType
    {
        VAT
    }
}
