/*
 * Follows two VAT-period submissions of one client from pending to completed. Both start with
 * status None and count as pending. UpdateSubmissionStatusAsync's last argument then marks one
 * accepted and one rejected, after which neither is pending and both are listed as completed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using Xunit;

namespace SolneTra.Tests.Data
{
    [Collection("Database")]
    public class SubmissionTests : DatabaseTest
    {
        [Fact]
        public async Task Submissions_PendingThenAcceptedOrRejected()
        {
            await SignInOwnerAsync();
            var client = await Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789"));
            SubmissionEntity Submission(int periodId) => new SubmissionEntity { ClientId = client.Id, SubmissionType = SubmissionType.VatPeriod, RelatedEntityId = periodId, Description = "VAT return", Request = "{\"periodKey\":\"24A1\"}", Status = SubmissionStatus.None, DateCreated = DateTime.Now };
            var accepted = await Data.Submissions.InsertSubmissionAsync(Submission(7));
            var rejected = await Data.Submissions.InsertSubmissionAsync(Submission(8));
            Assert.Equal(2, (await Data.Submissions.GetAllPendingSubmissionsAsync(client.Id)).Count());
            // With false, the lookup by period 7 finds the submission while it is still pending.
            Assert.Equal(accepted.Id, await Data.Submissions.GetSubmissionIdAsync(7, SubmissionType.VatPeriod, false));

            await Data.Submissions.UpdateSubmissionStatusAsync(accepted.Id, "{\"formBundleNumber\":\"1\"}", "corr-1", true);
            await Data.Submissions.UpdateSubmissionStatusAsync(rejected.Id, "{\"code\":\"INVALID_REQUEST\"}", "corr-2", false);

            Assert.Empty(await Data.Submissions.GetAllPendingSubmissionsAsync(client.Id));
            var completed = (await Data.Submissions.GetAllCompletedSubmissionsAsync(client.Id)).OrderBy(x => x.Id).ToList();
            Assert.Equal((SubmissionStatus.Accepted, SubmissionStatus.Rejected), (completed[0].Status, completed[1].Status));
            // With true, only an accepted submission is found, so the rejected one for period 8
            // gives 0.
            Assert.Equal(accepted.Id, await Data.Submissions.GetSubmissionIdAsync(7, SubmissionType.VatPeriod, true));
            Assert.Equal(0, await Data.Submissions.GetSubmissionIdAsync(8, SubmissionType.VatPeriod, true));
            // The content returned is the request JSON given at insert, not the response stored by
            // the status update.
            Assert.Equal("{\"periodKey\":\"24A1\"}", await Data.Submissions.GetSubmissionContentAsync(accepted.Id));
        }
    }
}
