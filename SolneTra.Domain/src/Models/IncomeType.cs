/*
 * Kind of income, turnover or other, with implicit values 0 and 1.
 */
namespace SolneTra.Domain.Models
{
    public enum IncomeType
    {
        Turnover,
        Other
    }
}
