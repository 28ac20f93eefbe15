using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Exceptions;
using Xunit;

namespace SolneTra.Tests.Api
{
    [Collection("Database")]
    public class VatJobTests : ApiTest
    {
        /// <summary>
        /// This is the first day of the month three months back, fixed once when the type loads.
        /// For a run in May it is 1 February, so the quarter ends 30 April
        /// (AddMonths(3).AddDays(-1)) and is due 7 June (AddMonths(4).AddDays(6)). That keeps the
        /// obligation inside the recent window the short sync searches.
        /// </summary>
        private static readonly DateTime QuarterStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-3);

        /// <summary>An open quarter at HMRC, synced into a period whose figures are entered as a summary.</summary>
        private async Task<VatUpdatePeriodEntity> PeriodWithSummaryAsync(decimal sales, decimal reclaimed, decimal? total = null)
        {
            Server.Hmrc.AddObligation(Vrn, "18A1", QuarterStart, QuarterStart.AddMonths(3).AddDays(-1), QuarterStart.AddMonths(4).AddDays(6));
            // This first sync is also what signs in at HMRC and stores the token that later calls
            // reuse.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            // Single holds because this obligation is the only one seeded.
            var period = (await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Single();
            // NetVatDue is the absolute difference, so 1234.56 and 200.10 give 1034.46. Totals ex
            // VAT are five times the VAT figures, and TotalVatDue follows sales unless a total is
            // passed, which lets a test send an inconsistent return.
            await Data.VAT.UpdateVatSummaryAsync(new VatSummaryEntity { VatPeriodId = period.Id, VatDueSales = sales, TotalVatDue = total ?? sales, VatReclaimedCurrPeriod = reclaimed, NetVatDue = Math.Abs(sales - reclaimed), TotalValueSalesExVAT = sales * 5, TotalValuePurchasesExVAT = reclaimed * 5 });
            return period;
        }

        [Fact]
        public async Task Obligations_ShortThenFullSearchBecomeVatPeriods()
        {
            // The 2018 quarter lies outside the short search, so only #001 appears after the first
            // sync.
            Server.Hmrc.AddObligation(Vrn, "18A1", new DateTime(2018, 4, 1), new DateTime(2018, 6, 30), new DateTime(2018, 8, 7));
            Server.Hmrc.AddObligation(Vrn, "#001", QuarterStart, QuarterStart.AddMonths(3).AddDays(-1), QuarterStart.AddMonths(4).AddDays(6));

            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            Assert.Equal(new[] { "#001" }, (await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Select(x => x.HmrcPeriodId));
            // With the third argument true the sync reaches back far enough to bring in the 2018
            // quarter as well.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, true, true);

            var periods = (await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).OrderBy(x => x.PeriodStart).ToList();
            Assert.Equal(new[] { "18A1", "#001" }, periods.Select(x => x.HmrcPeriodId));
            // "O" is HMRC's open status, and a freshly synced period has no local status.
            Assert.Equal((new DateTime(2018, 6, 30), "O", PeriodStatus.None), (periods[0].PeriodEnd, periods[0].HmrcStatus, periods[0].Status));
            // One window across both syncs shows that the second sync reused the stored token
            // instead of signing in again.
            Assert.Single(Window.Shown);
            Assert.Contains("access_token", Data.Settings.AuthToken);
        }

        [Fact]
        public async Task LiabilitiesAndPayments_AreSaved()
        {
            Server.Hmrc.AddLiability(Vrn, QuarterStart, QuarterStart.AddMonths(3).AddDays(-1), 1500.25m, 500m, DateTime.Today);
            Server.Hmrc.AddPayment(Vrn, 1000.25m, DateTime.Today.AddDays(-1));
            // This sync is needed only for its sign-in, because without a token the liability and
            // payment checks end quietly, as the next test shows.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);

            await Domain.CheckLiabilitiesAsync(Client.Id, true, false);
            await Domain.CheckPaymentsAsync(Client.Id, true, false);

            var liability = (await Data.GetLiabilitiesAsync(Client.Id)).Single();
            Assert.Equal((QuarterStart, 1500.25m, 500m, LiabilityType.VAT), (liability.From, liability.OriginalAmount, liability.OutstandingAmount.Value, liability.LiabilityType));
            Assert.Equal(1000.25m, (await Data.GetPaymentsAsync(Client.Id)).Single().Amount);
        }

        [Fact]
        public async Task Liabilities_WithoutTokenEndQuietlyWithoutSigningIn()
        {
            Server.Hmrc.AddLiability(Vrn, QuarterStart, QuarterStart.AddMonths(3).AddDays(-1), 1500.25m, 500m, DateTime.Today);

            // No earlier sync has run, so no token is stored; the call returns without error,
            // saves nothing and shows no window.
            await Domain.CheckLiabilitiesAsync(Client.Id, true, false);

            Assert.Empty(await Data.GetLiabilitiesAsync(Client.Id));
            Assert.Empty(Window.Shown);
        }

        [Fact]
        public async Task FinaliseAndSubmit_WithBoughtLicenceIsAcceptedAndReceiptStored()
        {
            // Without a licence the submit step throws InvalidLicenceException, as
            // Submit_WithoutActiveLicenceIsRefusedBeforeHmrc shows.
            await BuyLicenceAsync();
            var period = await PeriodWithSummaryAsync(1234.56m, 200.10m);
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting writes 1234,56. Finalising under de-DE and then checking that the
            // filed vatDueSales is a JSON float of 1234.56 proves the request is built
            // independently of culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(await Domain.FinaliseVatPeriodAsync(period) > 0);
            }
            finally
            {
                // The culture is restored in finally so a failed assertion cannot leave de-DE on
                // the thread for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(PeriodStatus.Finalised, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Status);

            await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id));

            var filed = Server.Hmrc.GetReturn(Vrn, "18A1");
            // netVatDue is 1234.56 − 200.10 = 1034.46, as derived in PeriodWithSummaryAsync.
            Assert.Equal((JTokenType.Float, 1234.56m, 1034.46m), (filed["vatDueSales"].Type, (decimal)filed["vatDueSales"], (decimal)filed["netVatDue"]));
            var submission = (await Data.Submissions.GetAllCompletedSubmissionsAsync(Client.Id)).Single();
            Assert.Equal(SubmissionStatus.Accepted, submission.Status);
            Assert.False(string.IsNullOrEmpty(submission.CorrelationId));
            Assert.Contains("formBundleNumber", submission.Response);
            Assert.Equal(PeriodStatus.Accepted, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Status);
            // A fresh sync shows the obligation as "F" once HMRC holds the return.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            Assert.Equal("F", (await Data.VAT.GetUpdatePeriodAsync(period.Id)).HmrcStatus);
        }

        [Fact]
        public async Task Finalise_PeriodSwitchedToTransactionsSendsTheirTotals()
        {
            var period = await PeriodWithSummaryAsync(100m, 20m);
            // The summary of 100 and 20 stays saved, but after the switch finalising takes its
            // figures from the transactions.
            await Data.VAT.UpdateVatPeriodDataEntryModeAsync(period.Id, PeriodDataEntryMode.Transaction);
            await Data.VAT.SaveTransactionAsync(new VatTransactionEntity { ClientId = Client.Id, TransactionType = VatTransactionType.Sale, TransactionDate = QuarterStart.AddDays(1), Description = "Invoice 1", NetAmount = 125m, VatPaid = 25m, GrossAmount = 150m, VatRate = 20m });

            await Domain.FinaliseVatPeriodAsync(await Data.VAT.GetUpdatePeriodAsync(period.Id));

            var request = JObject.Parse((await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)).Single().Request);
            // The single sale gives vatDueSales 25 and totalValueSalesExVAT 125, not the summary's
            // 100 and 500.
            Assert.Equal((25m, 125m), ((decimal)request["vatDueSales"], (decimal)request["totalValueSalesExVAT"]));
        }

        [Fact]
        public async Task Submit_WithoutActiveLicenceIsRefusedBeforeHmrc()
        {
            var period = await PeriodWithSummaryAsync(100m, 20m);
            // Finalising needs no licence; the check comes at submit.
            await Domain.FinaliseVatPeriodAsync(period);

            await Assert.ThrowsAsync<InvalidLicenceException>(async () => await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)));

            // Nothing reached HMRC, and the submission stays pending so it can be sent once a
            // licence is active.
            Assert.Null(Server.Hmrc.GetReturn(Vrn, "18A1"));
            Assert.Single(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id));
        }

        [Fact]
        public async Task Submit_ReturnHmrcRejectsLeavesThePeriodForCorrection()
        {
            await BuyLicenceAsync();
            var period = await PeriodWithSummaryAsync(100m, 20m, total: 90m);
            await Domain.FinaliseVatPeriodAsync(period);

            // Submission errors arrive wrapped in an AggregateException, here holding exactly one
            // HmrcApiException.
            var failure = await Assert.ThrowsAsync<AggregateException>(async () => await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)));

            var error = Assert.IsType<HmrcApiException>(failure.InnerExceptions.Single());
            Assert.Equal("INVALID_REQUEST", error.Status);
            Assert.Contains(error.AdditionalErrors, x => x.Code == "VAT_TOTAL_VALUE");
            // The rejected submission is moved to the completed list, and the period's status
            // returns to None so the figures can be corrected and finalised again.
            Assert.Equal(PeriodStatus.None, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Status);
            Assert.Equal(SubmissionStatus.Rejected, (await Data.Submissions.GetAllCompletedSubmissionsAsync(Client.Id)).Single().Status);
            Assert.Null(Server.Hmrc.GetReturn(Vrn, "18A1"));
        }

        [Fact]
        public async Task Submit_SignInRefusedAfterHmrcRefusedTheTokenReopensThePeriod()
        {
            await BuyLicenceAsync();
            var period = await PeriodWithSummaryAsync(100m, 20m);
            await Domain.FinaliseVatPeriodAsync(period);
            // The access token has run out and HMRC no longer takes the refresh token, and the user closes the sign-in window.
            Server.Hmrc.ExpireAccessTokens();
            var token = JObject.Parse(Data.Settings.AuthToken);
            token["refresh_token"] = "expired";
            await Data.Settings.SaveSettingAsync("AuthToken", token.ToString());
            Window.User = model => { };

            var failure = await Assert.ThrowsAsync<AggregateException>(async () => await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)));

            // The failure is marked fatal, yet the submission is still recorded as Rejected and
            // the period is reopened.
            Assert.True(Assert.IsType<HmrcApiException>(failure.InnerExceptions.Single()).IsFatal);
            Assert.Equal(SubmissionStatus.Rejected, (await Data.Submissions.GetAllCompletedSubmissionsAsync(Client.Id)).Single().Status);
            Assert.Equal(PeriodStatus.None, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Status);
        }

        [Fact]
        public async Task ResetPendingSubmission_ReopensThePeriod()
        {
            var period = await PeriodWithSummaryAsync(100m, 20m);
            await Domain.FinaliseVatPeriodAsync(period);

            // Resetting deletes the pending submission and sets the period back to None, so it can
            // be edited again.
            await Domain.ResetPendingSubmissionAsync((await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id)).Single());

            Assert.Empty(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id));
            Assert.Equal(PeriodStatus.None, (await Data.VAT.GetUpdatePeriodAsync(period.Id)).Status);
        }

        [Fact]
        public async Task ViewReturn_FiledAtHmrcFillsTheLocalSummary()
        {
            Server.Hmrc.AddObligation(Vrn, "18A1", QuarterStart, QuarterStart.AddMonths(3).AddDays(-1), QuarterStart.AddMonths(4).AddDays(6));
            Assert.Null(Server.Hmrc.FileReturn(Vrn, "{'periodKey':'18A1','vatDueSales':105.50,'vatDueAcquisitions':0,'totalVatDue':105.50,'vatReclaimedCurrPeriod':5.50," +
                "'netVatDue':100.00,'totalValueSalesExVAT':500,'totalValuePurchasesExVAT':30,'totalValueGoodsSuppliedExVAT':0,'totalAcquisitionsExVAT':0,'finalised':true}"));
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);

            // This call copies the figures HMRC holds for the return into the local summary.
            await Domain.CheckHMRCForVatReturnDetailsAsync((await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Single());

            var summary = await Data.VAT.GetVatSummaryAsync((await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Single().Id);
            Assert.Equal((105.50m, 5.50m, 100m, 500m), (summary.VatDueSales, summary.VatReclaimedCurrPeriod, summary.NetVatDue, summary.TotalValueSalesExVAT));
        }

        [Fact]
        public async Task ExpiredToken_IsRefreshedWithoutSigningInAgain()
        {
            // This first sync signs in and shows the one window that is expected.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            var firstToken = Data.Settings.AuthToken;
            Server.Hmrc.ExpireAccessTokens();
            Server.Hmrc.AddObligation(Vrn, "18A1", QuarterStart, QuarterStart.AddMonths(3).AddDays(-1), QuarterStart.AddMonths(4).AddDays(6));

            // The expired access token is replaced with the refresh token, so no second window
            // appears and the stored token changes.
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);

            Assert.Single(await Data.VAT.GetUpdatePeriodsAsync(Client.Id));
            Assert.Single(Window.Shown);
            Assert.NotEqual(firstToken, Data.Settings.AuthToken);
        }

        [Fact]
        public async Task TokensRefusedAfterRefresh_EndInAnErrorNotEndlessRetries()
        {
            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            // A negative lifetime makes every issued token, refreshed ones included, expired at
            // once, so a refresh can never succeed.
            Server.Hmrc.TokenLifetime = TimeSpan.FromSeconds(-1);
            Server.Hmrc.ExpireAccessTokens();

            var sync = Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);

            // The 30-second delay bounds the wait: a sync stuck in a refresh loop lets the delay
            // win, which fails the test instead of hanging it.
            Assert.Same(sync, await Task.WhenAny(sync, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal("INVALID_CREDENTIALS", (await Assert.ThrowsAsync<HmrcApiException>(() => sync)).Status);
        }

        [Fact]
        public async Task EvaluationMode_DemoApiAnswersWithoutHmrc()
        {
            // Only the file's existence matters, and DisposeAsync deletes it. The database file is
            // deleted and the parts are composed and initialised again, so the run starts fresh in
            // evaluation mode.
            File.WriteAllText(EvalModeFile, "");
            File.Delete(SolneTraFunctions.GetDatabasePath(false));
            Compose();
            await InitializeAsync();
            await BuyLicenceAsync();

            await Domain.CheckObligationPeriodsAsync(Client.Id, true, false, true);
            // The demo API answers with three periods, exactly one of them open at "O".
            Assert.Equal(3, (await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Count());
            var open = (await Data.VAT.GetUpdatePeriodsAsync(Client.Id)).Single(x => x.HmrcStatus == "O");
            await Data.VAT.UpdateVatSummaryAsync(new VatSummaryEntity { VatPeriodId = open.Id, VatDueSales = 10m, TotalVatDue = 10m, NetVatDue = 10m });
            await Domain.FinaliseVatPeriodAsync(open);
            await Domain.SubmitPendingSubmissionsAsync(await Data.Submissions.GetAllPendingSubmissionsAsync(Client.Id));

            Assert.Equal(PeriodStatus.Accepted, (await Data.VAT.GetUpdatePeriodAsync(open.Id)).Status);
            Assert.Empty(Window.Shown);
            Assert.Empty(Server.Hmrc.LastFraudHeaders);
        }
    }
}
