/*
 * Three kinds of self-employment obligation, valued 0 to 2 in order.
 */
namespace SolneTra.Domain.Models
{
    public enum SelfEmploymentObligationType
    {
        IncomeAndExpenditure,
        Crystallisation,
        EndOfPeriodStatement
    }
}
