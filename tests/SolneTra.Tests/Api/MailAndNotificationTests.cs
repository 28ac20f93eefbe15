using System;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Interfaces;
using Caliburn.Micro;
using Xunit;

namespace SolneTra.Tests.Api
{
    /// <summary>
    /// xUnit runs classes that share a collection name one after another. The app settings these
    /// tests change are process-wide, and these tests also share the database with the other
    /// classes in this collection.
    /// </summary>
    [Collection("Database")]
    public class MailAndNotificationTests : ApiTest
    {
        [Fact]
        public async Task Mails_ReachSendGridWithRecipientAndCode()
        {
            await Mail.MailActivationCodeAsync("clerk@practice.example", "Carl Clerk", "ACT-123");
            await Mail.MailUnknowDeviceCodeAsync("clerk@practice.example", "Carl Clerk", "DEV-456");
            await Mail.MailResetPasswordAsync("clerk@practice.example", "Carl Clerk", "RES-789");
            await Mail.MailFeedbackAsync("Printing", "clerk@practice.example", "Carl Clerk", "The receipt prints blank.");

            var mails = Server.SendGrid.Mails;
            // Mails are recorded in call order. The first three go to the address passed in, while
            // the feedback mail goes to the default system address instead.
            Assert.Equal(new[] { "clerk@practice.example", "clerk@practice.example", "clerk@practice.example", GlobalConstants.DefaultSystemEmailAddress }, mails.Select(x => x.To.Single()));
            // Every mail must be sent from the system address held in the data settings.
            Assert.All(mails, x => Assert.Equal(Data.Settings.SystemEmailAddress, x.From));
            Assert.Contains("ACT-123", mails[0].Text);
            Assert.Contains("DEV-456", mails[1].Text);
            Assert.Contains("RES-789", mails[2].Text);
            Assert.Contains("The receipt prints blank.", mails[3].Text);
        }

        [Fact]
        public async Task AntiFraudCheck_HeaderErrorsAreMailedToSupport()
        {
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            await IoC.Get<IVatApi>().ValidateAntiFraudHeadersAsync();

            // Single expects exactly one mail in total: the header report. The obligation check
            // before it must send none.
            var report = Server.SendGrid.Mails.Single();
            Assert.Equal(GlobalConstants.DefaultSystemEmailAddress, report.To.Single());
            // No licence is active yet, so the licence header is empty.
            Assert.Contains("EMPTY_HEADER: Header must not be empty [gov-vendor-license-ids]", report.Text);
            Assert.Contains("Gov-Client-Connection-Method: DESKTOP_APP_DIRECT", report.Text);
        }

        [Fact]
        public async Task Mail_RefusedKeyIsAnError()
        {
            Server.SendGrid.ApiKey = "SG.revoked";

            await Assert.ThrowsAsync<InvalidOperationException>(() => Mail.MailActivationCodeAsync("clerk@practice.example", "Carl Clerk", "ACT-123"));
            Assert.Empty(Server.SendGrid.Mails);
        }

        [Fact]
        public async Task Account_CreatedTermsAcceptedAndDeletedReachDynamoDb()
        {
            var details = new CompanyDetailsModel { CompanyName = "Smith & Co", Email = "office@smith.example", Postcode = "AB1 2CD" };
            await Cloud.AccountCreatedAsync(details, "db-1");
            await Cloud.TermsAcceptanceAsync("owner@practice.example", "db-1", "user-1");

            // The Clients item is keyed by the company details' Id, and the database id is stored
            // as an ordinary attribute.
            var account = Server.DynamoDb.GetItem("Clients", details.Id.ToString());
            Assert.Equal(("db-1", "Smith & Co", "AB1 2CD"), ((string)account["DatabaseId"]["S"], (string)account["CompanyName"]["S"], (string)account["Postcode"]["S"]));
            // Town was never set on the details, and the item is expected to have no Town
            // attribute.
            Assert.Null(account["Town"]);
            Assert.Equal("owner@practice.example", (string)Server.DynamoDb.GetItem("UserTaCAccepted", "user-1")["EmailAddress"]["S"]);

            await Cloud.DeleteDetailsForDatabaseIdAsync("db-1");
            // Deleting by database id removes the client item but leaves the terms acceptance
            // record, so that table still counts one.
            Assert.Equal(0, Server.DynamoDb.Count("Clients"));
            Assert.Equal(1, Server.DynamoDb.Count("UserTaCAccepted"));
        }

        [Fact]
        public async Task Account_OfflineIsRefusedAndNothingIsSent()
        {
            // The connectivity probe fails while DynamoDB's stand-in still answers.
            SetAppSetting("ConnectivityProbeUrl", Server.BaseAddress + "no-probe");

            await Assert.ThrowsAsync<InvalidOperationException>(() => Cloud.TermsAcceptanceAsync("owner@practice.example", "db-1", "user-1"));
            Assert.Equal(0, Server.DynamoDb.Count("UserTaCAccepted"));
        }
    }
}
