/*
 * The kinds of payment recorded; only VAT is defined.
 */
namespace SolneTra.Domain
{
    public enum PaymentType
    {
        VAT
    }
}
