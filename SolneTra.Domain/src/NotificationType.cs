/*
 * The kinds of system notification; only VATLicence is defined.
 */
namespace SolneTra.Domain
{
    public enum NotificationType
    {
        VATLicence
    }
}
