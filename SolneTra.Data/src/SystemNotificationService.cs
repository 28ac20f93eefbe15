/*
 * Stores and reads notification rows through SolneTraContext, opening a new context on each call.
 * Lookup by type and sub-type includes dismissed rows, while the full listing leaves them out. A
 * dismissed notification therefore still counts as present for LicenceService's duplicate checks
 * but is no longer returned by the listing. Removal and dismissal locate rows by the Id of the
 * passed entity, so an entity loaded by another context can be passed in.
 */
namespace SolneTra.Data
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;
    using Domain;
    using Domain.Interfaces;
    using Domain.Models;

    [Export(typeof(ISystemNotificationService))]
    public class SystemNotificationService : ISystemNotificationService
    {
        public async Task AddNotificationAsync(NotificationEntity entity)
        {
            using (var context = new SolneTraContext())
            {
                context.Notifications.Add(entity);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task<NotificationEntity> FindLicenceNotificationAsync(NotificationType notificationType, NotificationSubType notificationSubType)
        {
            using (var context = new SolneTraContext())
            {
                // Returns the first match whatever its IsDismissed value, or null.
                return await context.Notifications.FirstOrDefaultAsync(x => x.Type == notificationType && x.SubType == notificationSubType);
            }
        }

        public async Task<List<NotificationEntity>> GetAllNotificationsAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Dismissed notifications are filtered out here.
                return await context.Notifications.Where(x => !x.IsDismissed).ToListAsync();
            }
        }

        public async Task RemoveNotificationAsync(NotificationEntity entity)
        {
            using (var context = new SolneTraContext())
            {
                var notification = await context.Notifications.FindAsync(entity.Id);
                // An unknown Id leaves nothing to delete, and the save writes no changes.
                if (notification != null) { context.Notifications.Remove(notification); }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task RemoveNotificationsBasedOnTypeAsync(NotificationType notificationType)
        {
            using (var context = new SolneTraContext())
            {
                var notifications = context.Notifications.Where(x => x.Type == notificationType);
                // RemoveRange runs the query and marks every matching row, so one save deletes
                // them all.
                if (notifications != null) { context.Notifications.RemoveRange(notifications); }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task DismissNotificationAsync(NotificationEntity entity)
        {
            using (var context = new SolneTraContext())
            {
                // Dismissal only sets IsDismissed; the row stays, so FindLicenceNotificationAsync
                // still finds it.
                var notification = await context.Notifications.FindAsync(entity.Id);
                if (notification != null)
                {
                    notification.IsDismissed = true;
                    context.Entry(notification).Property(x => x.IsDismissed).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
