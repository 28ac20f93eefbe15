/*
 * Whether a VAT transaction is a sale or a purchase.
 */
namespace SolneTra.Domain.Models
{
    public enum VatTransactionType
    {
        Sale,
        Purchase
    }
}
