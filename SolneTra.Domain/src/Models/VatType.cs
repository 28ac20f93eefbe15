/*
 * VAT rate kind: standard, reduced or ZeroExcept, valued 0 to 2.
 */
namespace SolneTra.Domain.Models
{
    public enum VatType
    {
        Standard,
        Reduced,
        ZeroExcept
    }
}
