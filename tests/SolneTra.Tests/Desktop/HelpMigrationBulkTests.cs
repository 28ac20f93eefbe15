/*
 * Drives the help, old VSP data and bulk import view models against the test database. Each dialog
 * they open is answered through the Messages.User handler, which runs the dialog's async action on
 * a pool thread and blocks on it, so the call that opened the dialog returns only after that work
 * is done. Results are read from the sent mails, the last message, the settings and the screen
 * names recorded in Asked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.BulkImport;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Desktop.UI.ViewModels.Help;
using SolneTra.Desktop.UI.ViewModels.Migration;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Tests.CommonUI;
using Xunit;

namespace SolneTra.Tests.Desktop
{
    /// <summary>Help and feedback, the move from the old VSP data, the evaluation screen and the bulk import history.</summary>
    [Collection("Database")]
    public class HelpMigrationBulkTests : DesktopTest
    {
        [Fact]
        public async Task Feedback_BugReportMailedToSupportAndHelpOpensTheWebHelp()
        {
            await SignInOwnerAsync();
            var help = new HelpAndFeedbackViewModel(Data, Messages, IoC.Get<IMailManager>());
            // Task.Run unwraps the Task that SendAsync returns, so Wait blocks until the mail has
            // been sent; the asserts on the mail list below depend on that.
            Messages.User = dialog => Task.Run(() =>
            {
                var feedback = (EmailFeedbackViewModel)dialog;
                feedback.Message = "The totals do not add up";
                return feedback.SendAsync();
            }).Wait();
            // Argument 1 picks the bug report kind, which is named in the expected subject line.
            help.ShowFeedbackMessage(1);
            var mail = Server.SendGrid.Mails.Single();
            Assert.Equal("MTD SolneTra feedback: Report a bug", mail.Subject);
            Assert.Contains("From: Olive Owner <" + OwnerEmail + ">", mail.Text);
            Assert.Contains("The totals do not add up", mail.Text);
            Assert.Equal("Your message was successfully sent", LastMessage.Text);

            help.Help();
            Assert.Equal("https://www.vendor-help.example/Help/MTDfVAT", Assert.IsType<WebHelpViewModel>(Messages.Dialogs.Last()).WebAddress);
        }

        [Fact]
        public async Task EvaluationScreen_NextGoesHomeWhenNoOldVspDataIsFound()
        {
            // The check starts on in the seeded settings. With no old VSP data present, Next skips
            // the import prompt and goes straight home.
            Assert.True(Data.Settings.DoVSPClientCheck);
            await IoC.Get<EvalVersionViewModel>().NextAsync();
            Assert.Equal(nameof(SolneTraHomeViewModel), Asked.Last());
        }

        [Fact]
        public async Task VspPrompt_YesListsTheOldClientsNoWithDoNotAskAgainTurnsTheCheckOff()
        {
            var prompt = IoC.Get<DoVspImportViewModel>();
            await prompt.YesAsync();
            Assert.Equal(nameof(VspClientListViewModel), Asked.Last());
            // Without DoNotAskAgain, No leaves the check on. Only with it set does No turn the
            // check off and go home.
            await prompt.NoAsync();
            Assert.True(Data.Settings.DoVSPClientCheck);
            prompt.DoNotAskAgain = true;
            await prompt.NoAsync();
            Assert.False(Data.Settings.DoVSPClientCheck);
            Assert.Equal(nameof(SolneTraHomeViewModel), Asked.Last());
        }

        [Fact]
        public async Task BulkImportHistory_DetailsShownAndAPeriodOpenedInItsClient()
        {
            var owner = await SignInOwnerAsync();
            var client = await Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789"));
            // One history row with a single item detail pointing at period 42 of the saved client.
            // The same 42 comes back as the Id of the published view event.
            var history = await Data.VAT.SaveBulkImportHistoryAsync(new BulkImportHistoryEntity { UserId = owner.Id, ImportDate = DateTime.Now, TotalRows = 2, TotalAccepted = 1, TotalRejected = 1 });
            await Data.VAT.SaveImportItemDetailAsync(new ImportItemDetailEntity { BulkImportHistoryId = history.Id, ClientId = client.Id, PeriodId = 42 });
            // The catcher records every ChangeClientViewEvent published on the aggregator, which
            // is how opening the period is observed.
            var views = new Catcher<ChangeClientViewEvent>();
            Events.Subscribe(views);

            var bulk = IoC.Get<BulkImportViewModel>();
            ScreenExtensions.TryActivate(bulk);
            bulk.SelectedBulkRow = Assert.Single(await bulk.BulkImportHistory.Task);
            Messages.User = dialog => Task.Run(async () =>
            {
                var details = (ImportDetailsViewModel)dialog;
                // ImportDetails is set only after the dialog opens, so the handler polls for up to
                // 100 × 20 ms, two seconds, before reading it.
                for (var i = 0; i < 100 && details.ImportDetails == null; i++) await Task.Delay(20);
                Assert.Equal("Olive Owner", details.CreatedBy);
                details.SelectedVatImportItemDetail = Assert.Single(await details.ImportDetails.Task);
                await details.ViewObligationPeriodAsyn();
            }).Wait();
            bulk.ViewImportDetails();

            Assert.Equal(nameof(ClientSummaryViewModel), Asked.Last());
            // Opening the period both navigates to the client summary and publishes one event
            // naming the VAT module and period 42.
            Assert.Equal((ModuleType.VAT, 42), (views.Received.Single().View, views.Received.Single().Id));
        }
    }
}
