/*
 * The states of a VAT period; None is the default value.
 */
namespace SolneTra.Domain
{
    public enum PeriodStatus
    {
        None,
        Finalised,
        Accepted,
        Rejected,
    }
}
