using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Model;
using SolneTra.Common.UI.ViewModels.Audit;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using SolneTra.Payments.Models;
using SolneTra.Submissions.ViewModels;
using SolneTra.Tests.CommonUI;
using SolneTra.VAT.Model;
using SolneTra.VAT.ViewModels;
using Xunit;
using PaymentsScreen = SolneTra.Payments.ViewModels.ClientHomeScreenViewModel;
using SubmissionsScreen = SolneTra.Submissions.ViewModels.ClientHomeScreenViewModel;

namespace SolneTra.Tests.Modules
{
    [Collection("Database")]
    public class ModuleJobTests : ModuleTest
    {
        [Fact]
        public async Task Vat_NineBoxesEnteredSavedAsLiabilityAndPrinted()
        {
            // 500 of VAT is due and 800 reclaimed, so the net figure is the 300 gap between them,
            // and 300 is stored as the period's liability.
            var (period, boxes) = await PeriodWithBoxesAsync(500m, 800m);

            Assert.Equal((500m, 300m), (boxes.TotalVatDue, boxes.NetVatDue));
            Assert.Equal(300m, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Liability);
            // Rebuilt from the stored summary, which shows that the entered boxes were saved and
            // not only kept in memory.
            var saved = new VatPeriod(period.HmrcPeriodId, await Data.VAT.GetVatSummaryAsync(period.Id));
            Assert.Equal((500m, 800m, 2500m), (saved.VatDueSales, saved.VatReclaimedCurrPeriod, saved.TotalValueSalesExVAT));
            Printing.PrintVATSummaryReport(await Data.Clients.GetBusinessClientAsync(Data.CurrentClientId), saved.GetModel(-1), period.PeriodStart, period.PeriodEnd);
            // The printed report shows the 300 net figure.
            Assert.Contains("£300", Printed());
        }

        [Fact]
        public async Task Vat_TransactionsAddedEditedAndDeletedRecalculateTheBoxes()
        {
            var (period, _) = await PeriodWithBoxesAsync(0m, 0m);
            // Each item is dated at the period start, so listing up to the period end includes it;
            // its gross amount is net plus VAT.
            VatTransactionEntity Item(VatTransactionType type, decimal net, decimal vat) => new VatTransactionEntity { ClientId = Client.Id, TransactionType = type, TransactionDate = period.PeriodStart, Description = type.ToString(), NetAmount = net, VatPaid = vat, GrossAmount = net + vat, VatRate = 20m };
            var sale = await Data.VAT.SaveTransactionAsync(Item(VatTransactionType.Sale, 100m, 20m));
            var purchase = await Data.VAT.SaveTransactionAsync(Item(VatTransactionType.Purchase, 50m, 10m));
            var listed = (await Data.VAT.GetAllAvailableVatTransactionAsync(Client.Id, period.PeriodEnd)).ToList();
            var boxes = new VatPeriod();
            // From the two rows: sales VAT 20, reclaimed 10, net 20 − 10 = 10, with sales of 100
            // and purchases of 50 before VAT.
            await boxes.Initalise(period.HmrcPeriodId, listed);
            Assert.Equal((20m, 10m, 10m, 100m, 50m), (boxes.VatDueSales, boxes.VatReclaimedCurrPeriod, boxes.NetVatDue, boxes.TotalValueSalesExVAT, boxes.TotalValuePurchasesExVAT));

            var edited = Item(VatTransactionType.Sale, 250m, 50m);
            // Saving with the sale's id replaces that row; the single row at the end, with a gross
            // of 300, shows that no second sale was added.
            edited.Id = sale.Id;
            edited = await Data.VAT.SaveTransactionAsync(edited);
            // The period is told of the edit by removing the old row and then adding the new one;
            // adding without removing would count the sale twice.
            await boxes.RemoveTransaction(listed.Single(x => x.Id == sale.Id));
            await boxes.AddTransaction(edited);
            await Data.VAT.DeleteTransactionAsync(purchase);
            await boxes.RemoveTransaction(listed.Single(x => x.Id == purchase.Id));

            // Only the edited sale is left: VAT 50, nothing reclaimed, net 50, sales 250.
            Assert.Equal((50m, 0m, 50m, 250m), (boxes.VatDueSales, boxes.VatReclaimedCurrPeriod, boxes.NetVatDue, boxes.TotalValueSalesExVAT));
            Assert.Equal(300m, (await Data.VAT.GetAllAvailableVatTransactionAsync(Client.Id, period.PeriodEnd)).Single().GrossAmount);
        }

        [Fact]
        public async Task Vat_OverriddenTransactionOpenedKeepsItsSavedAmounts()
        {
            // 10 is not 20% of 100, so a recalculation would show 20.
            await Data.VAT.SaveTransactionAsync(new VatTransactionEntity { ClientId = Client.Id, TransactionType = VatTransactionType.Sale, TransactionDate = DateTime.Today, Description = "Mixed rates", NetAmount = 100m, VatPaid = 10m, GrossAmount = 110m, VatRate = 20m, OverrideCalculation = true });

            var opened = new VatTransactionModel((await Data.VAT.GetAllAvailableVatTransactionAsync(Client.Id, DateTime.Today)).Single()).GetModel();

            // The opened model keeps the saved 100 and 10, because the row is marked as
            // overridden.
            Assert.Equal((100m, 10m), (opened.NetAmount, opened.VatPaid));
        }

        [Fact]
        public void Vat_PeriodNotLinkedToAnHmrcObligationCannotBeFinalised()
        {
            // Without an HMRC period id, validation fails on PeriodKey; with an id and no summary
            // it passes.
            Assert.Equal("PeriodKey", new VatPeriod(null, new VatSummaryEntity()).Validate().Single().Path);
            Assert.Empty(new VatPeriod("18A1", null).Validate());
        }

        [Fact]
        public async Task Submissions_FinalisedLaterThenSubmittedReceiptPrintedAndPeriodOpened()
        {
            // A licence is bought before any submission test files anything with HMRC.
            await BuyLicenceAsync();
            var (period, _) = await PeriodWithBoxesAsync(100m, 20m);
            // Finalising turns the period into the one pending submission read below.
            await Domain.FinaliseVatPeriodAsync(period);
            var screen = Module<SubmissionsScreen>();
            screen.SelectedPendingSubmission = new SelectableSubmissionEntity((await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)).Single(), null);
            // The request carries 100 of VAT due and a net of 100 − 20 = 80.
            Assert.Equal((100m, 80m), (((VatPeriodRequestViewModel)screen.RequestDetails).VatDueSales, ((VatPeriodRequestViewModel)screen.RequestDetails).NetVatDue));
            // A pending submission cannot be printed yet, but its HMRC status can be reset.
            Assert.Equal((false, true), (screen.CanPrintSubmissionDetailsAsync, screen.CanResetHmrcStatusAsync));

            await Domain.SubmitPendingSubmissionsAsync(new[] { screen.SelectedPendingSubmission.Model });
            screen.SelectedPreviousSubmission = (await Data.Submissions.GetAllCompletedSubmissionsAsync(Client.Id)).Single();
            // A formBundleNumber in the reply marks it as accepted.
            Assert.Contains(((AcceptedResponseViewModel)screen.ResponseDetails).ResponseValues, x => x.Key == "formBundleNumber");
            // Once the submission is sent, the pending selection is cleared.
            Assert.Null(screen.SelectedPendingSubmission);
            await screen.PrintSubmissionDetailsAsync();
            Assert.Contains("Accepted by HMRC", Printed());
            // Subscribed only now, so the one event caught comes from ViewRelatedPeriodAsync.
            var opened = new Catcher<ChangeClientViewEvent>();
            Events.Subscribe(opened);
            await screen.ViewRelatedPeriodAsync();
            Assert.Equal((ModuleType.VAT, period.Id), (opened.Received.Single().View, opened.Received.Single().Id));
        }

        [Fact]
        public async Task Submissions_AcceptedBeforeTheVatSummaryHasLoadedStaysAccepted()
        {
            await BuyLicenceAsync();
            var (period, _) = await PeriodWithBoxesAsync(100m, 20m);
            await Domain.FinaliseVatPeriodAsync(period);
            // The VAT tab's summary listens for status changes from the moment it is made, before its periods load.
            var vatSummary = new VatSummaryViewModel(Data, Desk, Domain, Events, null);

            await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id));

            Assert.Equal(PeriodStatus.Accepted, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Status);
            // Caliburn.Micro's event aggregator holds handlers weakly; this keeps the summary
            // alive through the submission so its listener is really exercised.
            GC.KeepAlive(vatSummary);
        }

        [Fact]
        public async Task Submissions_ReturnAlreadyFiledElsewhereShowsHmrcsErrors()
        {
            await BuyLicenceAsync();
            var (period, _) = await PeriodWithBoxesAsync(100m, 20m);
            await Domain.FinaliseVatPeriodAsync(period);
            Assert.Null(Server.Hmrc.FileReturn(Vrn, (await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)).Single().Request));

            // The program's own filing then fails, yet it is still stored as a completed
            // submission holding HMRC's errors.
            await Assert.ThrowsAsync<AggregateException>(async () => await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)));
            var screen = Module<SubmissionsScreen>();
            screen.SelectedPreviousSubmission = (await Data.Submissions.GetAllCompletedSubmissionsAsync(Client.Id)).Single();

            Assert.Equal("DUPLICATE_SUBMISSION", ((RejectedResponseViewModel)screen.ResponseDetails).HmrcErrors.Single().Code);
            // Unlike a pending one, a rejected submission can be printed.
            Assert.True(screen.CanPrintSubmissionDetailsAsync);
        }

        [Fact]
        public async Task Payments_LiabilitiesAndPaymentsFetchedFromHmrcAndListed()
        {
            var from = QuarterStart;
            // The last day before three months on: a quarter starting 1 January ends 31 March.
            var to = QuarterStart.AddMonths(3).AddDays(-1);
            // A liability of 1500 with 500 still outstanding, and a payment of 1000 made
            // yesterday.
            Server.Hmrc.AddLiability(Vrn, from, to, 1500m, 500m, DateTime.Today);
            Server.Hmrc.AddPayment(Vrn, 1000m, DateTime.Today.AddDays(-1));
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            var screen = Module<PaymentsScreen>();

            // Each sync starts a fetch whose result is awaited through the screen's Task property.
            screen.SyncLiabilitiesWithHMRC();
            var rows = (await screen.Liabilities.Task).Select(x => new PaymentsAndLiabilitiesModel(x)).ToList();
            screen.SyncPaymentsWithHMRC();
            rows.AddRange((await screen.Payments.Task).Select(x => new PaymentsAndLiabilitiesModel(x)));

            Assert.Equal(new[] { $"Liability ({from:dd/MM/yyyy} - {to:dd/MM/yyyy})", "Payment" }, rows.Select(x => x.Description));
            // A payment has no outstanding amount, so its row holds null.
            Assert.Equal(new decimal?[] { 500m, null }, rows.Select(x => x.OutstandingAmount));
            Assert.Equal((1000m, LiabilityType.VAT), (rows[1].Amount, rows[1].LiabilityType));
        }

        [Fact]
        public async Task Payments_HmrcUnreachableStillListsWhatIsStored()
        {
            Server.Hmrc.AddPayment(Vrn, 1000m, DateTime.Today.AddDays(-1));
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            var screen = Module<PaymentsScreen>();
            screen.SyncPaymentsWithHMRC();
            // The first sync stores the payment locally before the server stops.
            await screen.Payments.Task;
            Server.Dispose();

            screen.SyncPaymentsWithHMRC();

            // With HMRC unreachable, the second sync still lists the 1000 payment stored by the
            // first.
            Assert.Equal(1000m, (await screen.Payments.Task).Single().Amount);
        }

        [Fact]
        public async Task PracticeStats_CountsPeriodsDueThisMonthAndListsTheirClients()
        {
            // Two periods due today: one left open and one, keyed 17A4, finalised.
            var (open, _) = await PeriodWithBoxesAsync(100m, 20m, due: DateTime.Today);
            var (finalised, _) = await PeriodWithBoxesAsync(100m, 20m, "17A4", DateTime.Today);
            await Domain.FinaliseVatPeriodAsync(finalised);

            var stats = await Stats.GetUpdatePeriodStatsForMonthAsync(DateTime.Today.Month, DateTime.Today.Year);
            // The open period, whose status is None, is counted under Data entry.
            Assert.Equal(new[] { new KeyValuePair<string, int>("Data entry", 1), new KeyValuePair<string, int>("Finalised", 1) }, stats);

            var rows = await Data.VAT.GetUpdatePeriodListForMonthAsync(DateTime.Today.Month, DateTime.Today.Year);
            Assert.Equal(new[] { (Client.Id, open.Id, PeriodStatus.None), (Client.Id, finalised.Id, PeriodStatus.Finalised) },
                rows.Select(x => (x.ClientId, x.PeriodId, x.Status)).OrderBy(x => x.Item3));
        }

        [Fact]
        public void Blank_AuditTrailOpensTheClientsAuditLogPanel()
        {
            var summary = new ClientSummaryViewModel(Modules, Data, Desk, Events, null);

            summary.AuditTrailLogs();

            // Opening the audit trail makes the Blank module's home screen active, and that screen
            // shows the audit logs for the current client.
            var blank = Assert.IsType<Blank.ViewModels.ClientHomeScreenViewModel>(summary.ActiveItem);
            Assert.Equal(Client.Id, Assert.IsType<ClientAuditLogsViewModel>(blank.ActiveItem).ClientId);
            // Exactly these three module types are loaded, with their names as the enum spells
            // them.
            Assert.Equal(new[] { ModuleType.Submission, ModuleType.Blank, ModuleType.PyamentsAndLiabilities }, Modules.Select(x => x.ModuleType).OrderBy(x => x).ToArray());
        }
    }
}
