/*
 * Form kinds named CT600 through CT600K plus CTTrade and CTProperty, numbered 0 to 13 by
 * declaration order.
 */
namespace SolneTra.Domain.Models
{
    public enum SupplementType
    {
        CT600,
        CT600A,
        CT600B,
        CT600C,
        CT600D,
        CT600E,
        CT600F,
        CT600G,
        CT600H,
        CT600I,
        CT600J,
        CT600K,
        CTTrade,
        CTProperty
    }
}
