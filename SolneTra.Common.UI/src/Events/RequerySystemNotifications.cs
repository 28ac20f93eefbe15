/*
 * Message that carries the NotificationType to query again; only the constructor sets it.
 */
namespace SolneTra.Common.UI.Events
{
    using SolneTra.Domain;

    public class RequerySystemNotifications
    {
        public RequerySystemNotifications(NotificationType notificationType)
        {
            this.NotificationType = notificationType;
        }

        public NotificationType NotificationType { get; private set; }
    }
}
