/*
 * Maps Notification rows: a message classed by severity, type and subtype, with flags saying
 * whether it may be dismissed and whether it has been.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Notification")]
    public class NotificationEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public string Message { get; set; }
        public bool CanBeDismissed { get; set; }
        public bool IsDismissed { get; set; }
        public NotificationSeverity Severity { get; set; }
        public NotificationType Type { get; set; }
        public NotificationSubType SubType { get; set; }
    }
}
