/*
 * Licence expiry warnings at 30, 20, 10 and 5 days, expiry, or None.
 */
namespace SolneTra.Domain
{
    public enum NotificationSubType
    {
        None,
        Licence30Day,
        Licence20Day,
        Licence10Day,
        Licence5Day,
        LicenceExpired
    }
}
