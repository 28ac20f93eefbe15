/*
 * Three levels of notification importance, from Info up to Critical.
 */
namespace SolneTra.Domain
{
    public enum NotificationSeverity
    {
        Info,
        Warning,
        Critical
    }
}
