/*
 * Whether a transaction is income or expense; the Display names match the member names.
 */
using System.ComponentModel.DataAnnotations;

namespace SolneTra.Domain.Models
{
    public enum TransactionType
    {
        [Display(Name = "Income")]
        Income,
        [Display(Name = "Expense")]
        Expense
    }
}
