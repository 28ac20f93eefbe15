/*
 * Legal form of a business: sole trader, partnership or limited company.
 */
namespace SolneTra.Domain.Models
{
    public enum BusinessType
    {
        SoleTrader,
        Partnership,
        LimitedCompany
    }
}
