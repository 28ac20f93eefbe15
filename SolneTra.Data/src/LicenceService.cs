/*
 * Manages licences stored through SolneTraContext: listing, importing, activating and deactivating
 * them, and checking user and submission limits against the active licence of a given type.
 * Database work uses a new SolneTraContext per call, so no tracked entities are shared between
 * calls. The submission check counts only clients already recorded by SetLicenceItemAsUsedAsync,
 * so recording each submitted client is what consumes the licence. Expiry warnings go through the
 * injected notification service, and each new warning replaces any earlier licence notification of
 * that type. A value of -1 in NumberOfUsers or NumberOfSubmissions switches that limit off.
 */
namespace SolneTra.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data.Entity;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Domain;
    using Domain.Helpers;
    using Domain.Interfaces;
    using Domain.Interfaces.Services;
    using Domain.Models;

    [Export(typeof(ILicenceService))]
    public class LicenceService : ILicenceService
    {
        /// <summary>
        /// Injected by MEF through the importing constructor; used only to find, clear and add
        /// licence expiry notifications.
        /// </summary>
        private readonly ISystemNotificationService systemNotificationService;

        [ImportingConstructor]
        public LicenceService(ISystemNotificationService systemNotificationService)
        {
            this.systemNotificationService = systemNotificationService;
        }

        public async Task<string> GetDatabaseIdAsync()
        {
            // Reads the configuration row with key 1; an empty string is returned when that row is
            // absent.
            using (var context = new SolneTraContext()) { var config = await context.DatabaseConfig.FindAsync(1); return config == null ? string.Empty : config.DatabaseId; }
        }

        public async Task<IEnumerable<LicenceEntity>> GetActiveLicencesAsync()
        {
            using (var context = new SolneTraContext())
            {
                // The list is materialised before the context is disposed; the licence with the
                // latest expiry comes first.
                return await context.Licences.Where(x => x.IsActive).OrderByDescending(x => x.Expires).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<LicenceEntity>> GetNonActiveLicencesAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Same ordering as the active list, but for licences not currently active.
                return await context.Licences.Where(x => !x.IsActive).OrderByDescending(x => x.Expires).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<InvoiceDetailsEntity>> GetInvoiceDetailsAsync()
        {
            using (var context = new SolneTraContext())
            {
                return await context.InvoiceDetails.ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task InsertLicenceAsync(LicenceEntity licenceEntity, InvoiceDetailsEntity invoiceDetailsEntity)
        {
            // A null licence makes the whole call do nothing, invoice details included; otherwise
            // both entities are written by one SaveChangesAsync call.
            if (licenceEntity != null)
            {
                using (var context = new SolneTraContext())
                {
                    context.Licences.Add(licenceEntity);
                    context.InvoiceDetails.Add(invoiceDetailsEntity);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        public async Task<bool> HasLicenceToViewModuleAsync(LicenceType licenceType, int userId)
        {
            using (var context = new SolneTraContext())
            {
                LicenceEntity licence = await context.Licences.FirstOrDefaultAsync(x => x.IsActive && x.LicenceType == licenceType).ConfigureAwait(false);
                // No active licence of this type means there is no limit to enforce, so access is
                // granted.
                if (licence == null) { return true; }

                // Counts every user whose AccountStatus is Active, not only users linked to this
                // licence.
                int noOfUsers = context.Users.Count(x => x.AccountStatus == AccountStatus.Active);

                // When a limit is set and exceeded, only users with a LicenceUsers row for this
                // licence keep access; e.g. a limit of 5 with 6 active users denies anyone not
                // listed. A limit of -1, or a count within the limit, grants access.
                if (licence.NumberOfUsers != -1 && noOfUsers > licence.NumberOfUsers) { return (await context.LicenceUsers.FirstOrDefaultAsync(x => x.LicenceId == licence.Id && x.UserId == userId).ConfigureAwait(false) != null); }

                return true;
            }
        }

        public async Task<bool> CanUserSignInWithCurrentLicenceLimits(LicenceType licenceType, int userId)
        {
            try
            {
                using (var context = new SolneTraContext())
                {
                    LicenceEntity licence = await context.Licences.FirstOrDefaultAsync(x => x.IsActive && x.LicenceType == licenceType).ConfigureAwait(false);
                    // The caller's own account is left out of the count; e.g. with a limit of 3,
                    // three other system users give false and two give true.
                    if (licence != null && licence.NumberOfUsers != -1) { return (await context.SystemUsers.Where(x => x.Id != userId).CountAsync() < licence.NumberOfUsers); }
                }
            }
            catch { }

            // Reached when there is no active licence, the limit is -1, or any exception was
            // thrown inside the try, so in all those cases sign-in is allowed.
            return true;
        }

        public async Task ActivateLicenceAsync(int licenceId)
        {
            using (var context = new SolneTraContext())
            {
                LicenceEntity licence = await context.Licences.FindAsync(licenceId).ConfigureAwait(false);
                // FindAsync looks up by primary key; unknown and already-active licences are
                // rejected before anything changes.
                if (licence == null) { throw new InvalidOperationException("The passed in licence is invalid"); }
                if (licence.IsActive) { throw new InvalidOperationException("The selected licence is already activated"); }

                // Every currently active licence of the same type is switched off first, so this
                // call leaves the chosen licence as the only active one of its type.
                List<LicenceEntity> activeLicences = await context.Licences.Where(x => x.LicenceType == licence.LicenceType && x.IsActive).ToListAsync().ConfigureAwait(false);
                foreach (LicenceEntity activeLicence in activeLicences)
                {
                    activeLicence.IsActive = false;
                    // Flags the IsActive column on each tracked entity so it is included in the
                    // update.
                    context.Entry(activeLicence).Property(x => x.IsActive).IsModified = true;
                }

                licence.IsActive = true;
                context.Entry(licence).Property(x => x.IsActive).IsModified = true;
                // One SaveChangesAsync writes the deactivations and the activation together.
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task DeactivateLicenceAsync(int licenceId)
        {
            using (var context = new SolneTraContext())
            {
                LicenceEntity licence = await context.Licences.FindAsync(licenceId).ConfigureAwait(false);
                if (licence == null) { throw new InvalidOperationException("The passed in licence is invalid"); }
                // Same checks as activation: unknown ids throw, and so does a licence that is
                // already inactive.
                if (!licence.IsActive) { throw new InvalidOperationException("The selected licence is already deactivated"); }

                licence.IsActive = false;
                context.Entry(licence).Property(x => x.IsActive).IsModified = true;
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task ImportLicenceAsync(string path)
        {
            // Only existence is checked; the whole file text is passed to
            // SolneTraFunctions.Decrypt.
            if (!File.Exists(path)) { throw new ArgumentException("Invalid licence import path"); }

            // The decrypted text is split on commas with empty fields dropped, so an empty field
            // shifts the later fields and changes the field count.
            var details = SolneTraFunctions.Decrypt(File.ReadAllText(path)).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Expected fields in order: type marker, visible id, expiry date, submission count,
            // user count. Any other field count or type marker returns without error and without
            // saving anything.
            if ((details.Length == 5) && (details[0] == "VAT"))
            {
                using (var context = new SolneTraContext())
                {
                    var visibleId = details[1];
                    // VisibleId must be unique; importing the same licence again throws instead of
                    // adding a second copy.
                    if (context.Licences.Any(x => x.VisibleId == visibleId)) { throw new InvalidOperationException("The selected licence already exists in the system"); }

                    // The initializer runs before Add, so a bad date, a non-numeric count or an
                    // unsupported submission count throws here and nothing is saved. An imported
                    // licence starts inactive and needs ActivateLicenceAsync before any check uses
                    // it.
                    context.Licences.Add(new LicenceEntity
                    {
                        Description = GetVATLicenceDescription(int.Parse(details[3])),
                        Expires = GetDateFromStringImport(details[2]),
                        HasInvoiceDetails = false,
                        IsActive = false,
                        LicenceType = LicenceType.VAT,
                        NumberOfSubmissions = int.Parse(details[3]),
                        NumberOfUsers = int.Parse(details[4]),
                        VisibleId = visibleId
                    });

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        public async Task<LicenceCheckResult> CanFulfilSubmissionRequestsAsync(IEnumerable<int> clients, LicenceType licenceType)
        {
            // Starts as allowed; each failing branch below switches it to refused and sets a
            // reason.
            var canFulfil = new LicenceCheckResult { CanFulfilRequest = true };

            using (var context = new SolneTraContext())
            {
                var activeLicence = await context.Licences.FirstOrDefaultAsync(x => x.LicenceType == licenceType && x.IsActive).ConfigureAwait(false);
                if (activeLicence != null)
                {
                    // Expiry is compared with the local current time, time of day included.
                    if (DateTime.Now <= activeLicence.Expires)
                    {
                        // A submission count of -1 means unlimited, so no counting is done.
                        if (activeLicence.NumberOfSubmissions != -1)
                        {
                            // Get list of clients that have already been submitted
                            var licenceSubmissions = await context.LicenceSubmissions.Where(x => x.LicenceId == activeLicence.Id).ToListAsync().ConfigureAwait(false);
                            // Example: a 10-submission licence with 7 recorded clients leaves 3; a
                            // request for clients 3, 5, 5 and 9, with 5 already recorded, becomes
                            // three distinct ids of which two are new, leaving 1, so the request
                            // passes. Four new clients would leave -1 and fail.
                            var remaining = activeLicence.NumberOfSubmissions - licenceSubmissions.Count;

                            // Each client not yet submitted under this licence uses up one remaining submission
                            foreach (int id in clients.Distinct()) { if (!licenceSubmissions.Any(x => x.ClientId == id)) { remaining--; } }

                            // Check to see if there is still a remaining submission...
                            if (remaining < 0)
                            {
                                canFulfil.CanFulfilRequest = false;
                                // The message reports the remaining count before this request,
                                // e.g. 3 of 10.
                                canFulfil.FailedReason = $"You do not have sufficient {licenceType} licences to fulfil the submission request:{Environment.NewLine}{Environment.NewLine}You have{" "}{activeLicence.NumberOfSubmissions - licenceSubmissions.Count}{" "}of{" "}{activeLicence.NumberOfSubmissions}{" "}remaining submissions.";
                            }
                        }
                    }
                    else
                    {
                        canFulfil.CanFulfilRequest = false;
                        canFulfil.FailedReason = $"Unable to submit the requested details as the current {licenceType} licence has expired.";
                    }
                }
                else
                {
                    canFulfil.CanFulfilRequest = false;
                    canFulfil.FailedReason = $"Unable to submit the requested details as there is no active {licenceType} licence.";
                }
            }

            return canFulfil;
        }

        public async Task SetLicenceItemAsUsedAsync(int clientId, LicenceType licenceType)
        {
            using (var context = new SolneTraContext())
            {
                var activeLicence = await context.Licences.FirstOrDefaultAsync(x => x.LicenceType == licenceType && x.IsActive).ConfigureAwait(false);
                if (activeLicence != null)
                {
                    // A client is recorded at most once per licence, so further submissions for
                    // the same client do not use up more of the count; with no active licence
                    // nothing is recorded.
                    if (!context.LicenceSubmissions.Any(x => x.ClientId == clientId && x.LicenceId == activeLicence.Id))
                    {
                        context.LicenceSubmissions.Add(new LicenceSubmissionEntity
                        {
                            ClientId = clientId,
                            LicenceId = activeLicence.Id,
                            DateOfFirstSubmission = DateTime.Now
                        });

                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
        }

        public async Task CheckForLicenceExpireMessagesAsync(LicenceType licenceType)
        {
            using (var context = new SolneTraContext())
            {
                // The licenceType argument selects the licence, but the notifications raised below
                // are filed under NotificationType.VATLicence with VAT wording.
                var vatLicence = await context.Licences.FirstOrDefaultAsync(x => x.IsActive && x.LicenceType == licenceType).ConfigureAwait(false);
                if (vatLicence != null)
                {
                    // Both sides are cut to dates, so time of day does not matter; a licence
                    // expiring tomorrow gives 1 and one that expired yesterday gives -1.
                    var daysUntil = vatLicence.Expires.Date.Subtract(DateTime.Now.Date).Days;
                    // More than 30 days away raises nothing and leaves existing notifications
                    // untouched.
                    if (daysUntil <= 30)
                    {
                        if (daysUntil < 0)
                        {
                            // An existing expired notice, dismissed or not, prevents a duplicate
                            // from being added.
                            var license = await systemNotificationService.FindLicenceNotificationAsync(NotificationType.VATLicence, NotificationSubType.LicenceExpired);
                            if (license != null) { return; }

                            // Earlier warnings of this type are cleared before the critical expiry
                            // notice, which cannot be dismissed, is added.
                            await systemNotificationService.RemoveNotificationsBasedOnTypeAsync(NotificationType.VATLicence);
                            await systemNotificationService.AddNotificationAsync(new NotificationEntity
                            {
                                CanBeDismissed = false,
                                IsDismissed = false,
                                Message = "Your VAT licence has expired, you will be unable to submit any returns.",
                                Severity = NotificationSeverity.Critical,
                                Type = NotificationType.VATLicence,
                                SubType = NotificationSubType.LicenceExpired
                            });

                            return;
                        }

                        // Bands are 21 to 30 days, 11 to 20, 6 to 10, and 0 to 5; e.g. 25 days
                        // left falls in the 30-day band and 8 days in the 10-day band.
                        if ((daysUntil <= 30) && (daysUntil > 20))
                        {
                            await CheckForLicenceNotificationAsync(NotificationType.VATLicence, NotificationSubType.Licence30Day, vatLicence.Expires.ToShortDateString());
                            return;
                        }

                        if ((daysUntil <= 20) && (daysUntil > 10))
                        {
                            await CheckForLicenceNotificationAsync(NotificationType.VATLicence, NotificationSubType.Licence20Day, vatLicence.Expires.ToShortDateString());
                            return;
                        }

                        if ((daysUntil <= 10) && (daysUntil > 5))
                        {
                            await CheckForLicenceNotificationAsync(NotificationType.VATLicence, NotificationSubType.Licence10Day, vatLicence.Expires.ToShortDateString());
                            return;
                        }

                        if ((daysUntil <= 5) && (daysUntil >= 0))
                        {
                            await CheckForLicenceNotificationAsync(NotificationType.VATLicence, NotificationSubType.Licence5Day, vatLicence.Expires.ToShortDateString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if a notification with this sub-type already exists; otherwise it removes
        /// all notifications of the type, such as an earlier band's warning, and adds the new one,
        /// so crossing into a new band replaces the old warning.
        /// </summary>
        private async Task CheckForLicenceNotificationAsync(NotificationType notificationType, NotificationSubType notificationSubType, string licenceExpires)
        {
            var license = await systemNotificationService.FindLicenceNotificationAsync(notificationType, notificationSubType);
            if (license != null) { return; }

            await systemNotificationService.RemoveNotificationsBasedOnTypeAsync(notificationType);
            // Only the 5-day warning cannot be dismissed; the earlier bands can.
            await systemNotificationService.AddNotificationAsync(new NotificationEntity
            {
                CanBeDismissed = notificationSubType != NotificationSubType.Licence5Day,
                IsDismissed = false,
                Message = $"Your VAT licence is due to expire {licenceExpires}.",
                Severity = NotificationSeverity.Warning,
                Type = notificationType,
                SubType = notificationSubType
            });
        }

        private DateTime GetDateFromStringImport(string date)
        {
            // Expects three hyphen-separated numbers read as year, month and day; the wrong number
            // of parts throws ArgumentException, while non-numeric parts or an impossible date
            // throw from int.Parse or the DateTime constructor.
            var splitDate = date.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitDate.Length != 3) { throw new ArgumentException("Import expire date is not valid"); }

            return new DateTime(int.Parse(splitDate[0]), int.Parse(splitDate[1]), int.Parse(splitDate[2]));
        }

        private string GetVATLicenceDescription(int submissionCount)
        {
            // Only -1, 1 and 10 are recognised; any other imported submission count throws
            // IndexOutOfRangeException and so makes the import fail.
            switch (submissionCount)
            {
                case -1:
                    return "Unlimited (Submit unlimited VAT returns)";
                case 1:
                    return "Individual (Submit VAT returns for 1 business)";
                case 10:
                    return "Limited (Submit VAT returns for up to 10 business)";
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        public async Task DeleteAllAvailableLicencesAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Deletes every inactive licence in one save; active licences are kept.
                var licences = await context.Licences.Where(x => !x.IsActive).ToListAsync();
                context.Licences.RemoveRange(licences);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}
