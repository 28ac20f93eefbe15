/*
 * Exercises the licence service on a fresh database. A licence enters only through
 * BuyLicenceAsync, which inserts a VAT licence with its invoice and then activates it. The tests
 * then ask whether submission requests can be met, which expiry notice appears at each distance
 * from expiry, and whether a user beyond the licence's user limit may sign in. File import is
 * tried only to check that it refuses bad input.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using Xunit;

namespace SolneTra.Tests.Data
{
    /// <summary>Every test starts with no licence; a licence is only had by buying one.</summary>
    [Collection("Database")]
    public class LicenceTests : DatabaseTest
    {
        /// <summary>What the payment screen records once an order is complete, then activated.</summary>
        private async Task BuyLicenceAsync(string visibleId, int daysLeft, int submissions, int users)
        {
            // Expiry is counted in whole days from today's date, so daysLeft 0 expires today and
            // -1 expired yesterday. The tests pass -1 for submissions or users where they do not
            // mean to hit that limit.
            var licence = new LicenceEntity { VisibleId = visibleId, Description = "VAT licence", Expires = DateTime.Now.Date.AddDays(daysLeft), LicenceType = LicenceType.VAT, NumberOfSubmissions = submissions, NumberOfUsers = users };
            await Licences.InsertLicenceAsync(licence, new InvoiceDetailsEntity { LicenceKey = visibleId, InvoiceNumber = 1, DateOfIssue = DateTime.Now.Date });
            await Licences.ActivateLicenceAsync(licence.Id);
        }

        [Fact]
        public async Task ImportLicence_FileThatIsNotALicenceIsRefused()
        {
            var file = Path.Combine(SolneTraFunctions.GetDatabaseFolder(), "licence.txt");
            // The file holds one plain comma-separated line, which the import must refuse; the
            // test accepts any exception type.
            File.WriteAllText(file, "VAT,SOLNE-1,2099-1-1,-1,5");

            await Assert.ThrowsAnyAsync<Exception>(() => Licences.ImportLicenceAsync(file));
            // A path that does not exist is refused with an ArgumentException in particular, and
            // neither attempt may leave a non-active licence behind.
            await Assert.ThrowsAsync<ArgumentException>(() => Licences.ImportLicenceAsync(file + ".missing"));
            Assert.Empty(await Licences.GetNonActiveLicencesAsync());
        }

        [Fact]
        public async Task SubmissionRequest_WithoutActiveLicenceIsRefused()
        {
            // With no licence bought, a request for client 1 is refused and the reason names the
            // missing active VAT licence.
            var check = await Licences.CanFulfilSubmissionRequestsAsync(new[] { 1 }, LicenceType.VAT);

            Assert.False(check.CanFulfilRequest);
            Assert.Contains("no active VAT licence", check.FailedReason);
        }

        [Fact]
        public async Task SubmissionRequest_UsedUpOrExpiredLicenceIsRefused()
        {
            // One submission, a hundred days left and no user limit.
            await BuyLicenceAsync("SOLNE-1", 100, 1, -1);
            // Two pending periods of one client take one submission.
            Assert.True((await Licences.CanFulfilSubmissionRequestsAsync(new[] { 1, 1 }, LicenceType.VAT)).CanFulfilRequest);
            // This spends the only submission on client 1. A further request for client 1 still
            // passes, so a client already counted is not charged again; adding client 2 needs a
            // second submission and fails.
            await Licences.SetLicenceItemAsUsedAsync(1, LicenceType.VAT);

            Assert.True((await Licences.CanFulfilSubmissionRequestsAsync(new[] { 1 }, LicenceType.VAT)).CanFulfilRequest);
            Assert.False((await Licences.CanFulfilSubmissionRequestsAsync(new[] { 1, 2 }, LicenceType.VAT)).CanFulfilRequest);
            // A second licence that expired yesterday; a request for client 2 now reports the
            // expired reason.
            await BuyLicenceAsync("SOLNE-2", -1, -1, -1);
            Assert.Contains("has expired", (await Licences.CanFulfilSubmissionRequestsAsync(new[] { 2 }, LicenceType.VAT)).FailedReason);
        }

        [Fact]
        public async Task ExpiryNotices_AppearAtTheThresholds()
        {
            // Each call buys one more licence with the given days left and reruns the check.
            // SingleOrDefault means at most one notice is expected in the whole list after each
            // step.
            async Task<NotificationEntity> NoticeAsync(int daysLeft)
            {
                await BuyLicenceAsync("SOLNE-" + daysLeft, daysLeft, -1, -1);
                await Licences.CheckForLicenceExpireMessagesAsync(LicenceType.VAT);
                return (await Notifications.GetAllNotificationsAsync()).SingleOrDefault();
            }

            // Thresholds traced: 31 days gives no notice, 25 a dismissable 30-day warning and 10
            // the 10-day notice. 0 gives the 5-day notice, which cannot be dismissed, and -1 a
            // critical expired notice.
            Assert.Null(await NoticeAsync(31));
            var notice = await NoticeAsync(25);
            Assert.Equal((NotificationSubType.Licence30Day, NotificationSeverity.Warning, true), (notice.SubType, notice.Severity, notice.CanBeDismissed));
            Assert.Equal(NotificationSubType.Licence10Day, (await NoticeAsync(10)).SubType);
            notice = await NoticeAsync(0);
            Assert.Equal((NotificationSubType.Licence5Day, false), (notice.SubType, notice.CanBeDismissed));
            notice = await NoticeAsync(-1);
            Assert.Equal((NotificationSubType.LicenceExpired, NotificationSeverity.Critical, false), (notice.SubType, notice.Severity, notice.CanBeDismissed));
        }

        [Fact]
        public async Task SignIn_BeyondTheLicencesUserLimitIsRefused()
        {
            await SignInOwnerAsync();
            await AddActiveUserAsync("clerk@practice.example", "Carl Clerk", null);
            await BuyLicenceAsync("SOLNE-1", 100, -1, 1);

            // Composes the services anew on the same database, so the sign-ins below meet the
            // bought licence as at the next program start.
            StartProgram();
            // The licence allows one user, so the test expects the second account to be refused
            // while the owner still signs in.
            var ex = await Assert.ThrowsAsync<ApplicationException>(() => Data.Users.SignInAsync("clerk@practice.example", Secure("Secret#1"), Environment.MachineName));
            Assert.Contains("user limit", ex.Message);
            Assert.NotNull(await Data.Users.SignInAsync(OwnerEmail, Secure("Secret#1"), Environment.MachineName));
            // The test expects the VAT module to stay closed to the owner after this sign-in.
            Assert.False(Permissions.CanViewModule(LicenceType.VAT));
        }
    }
}
