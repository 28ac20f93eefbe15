/*
 * The licence kinds that CanViewModule checks; only VAT is defined.
 */
namespace SolneTra.Domain
{
    public enum LicenceType
    {
        VAT
    }
}
