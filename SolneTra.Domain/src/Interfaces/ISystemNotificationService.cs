/*
 * Manages system notifications: listing, adding, removing one or all of a type, and dismissing.
 * FindLicenceNotificationAsync looks one up by type and subtype, such as VATLicence with
 * Licence10Day.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface ISystemNotificationService
    {
        Task<List<NotificationEntity>> GetAllNotificationsAsync();
        Task<NotificationEntity> FindLicenceNotificationAsync(NotificationType notificationType, NotificationSubType notificationSubType);
        Task AddNotificationAsync(NotificationEntity entity);
        Task RemoveNotificationAsync(NotificationEntity entity);
        Task RemoveNotificationsBasedOnTypeAsync(NotificationType notificationType);
        Task DismissNotificationAsync(NotificationEntity entity);
    }
}
