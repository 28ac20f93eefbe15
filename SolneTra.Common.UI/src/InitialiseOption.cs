/*
 * Option keys for the dictionary that initialisable screens receive.
 */
namespace SolneTra.Common.UI
{
    public enum InitialiseOption
    {
        ClientId,
        AccountDetails,
        SkipObligationCheck,
        ReadOnly,
        RemoveBackNavigation
    }
}
