/*
 * The legal forms a client can take, from an individual to a company.
 */
namespace SolneTra.Domain
{
    public enum ClientType
    {
        Individual,
        Partnership,
        Trust,
        Company,
        SoleTrade
    }
}
