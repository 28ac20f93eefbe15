/*
 * Stands in for the live VAT client with canned, partly random data behind short delays, drawing
 * on the repository where it can. Liabilities come from filed stored periods not yet matched by a
 * stored liability, and payments mirror stored liabilities. Obligations are either the next
 * quarter after the latest stored period or, for a client with no periods, a made-up history of
 * three quarters. A submission writes a fabricated response string to the stored submission and
 * reports acceptance. Viewing a return invents figures taxed at 20% of random bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Api.Model;
using SolneTra.Hmrc.Domain.Models.VAT;
using TaxPeriod = SolneTra.Hmrc.Domain.Models.VAT.TaxPeriod;
using System.ComponentModel.Composition;
using SolneTra.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Interfaces;

namespace SolneTra.Hmrc.Api
{
    /// <summary>
    /// Exported under a named contract, so it is only supplied to imports that ask for
    /// "IVatApiDemo" and never displaces VatApi on the default contract.
    /// </summary>
    [Export("IVatApiDemo", typeof(IVatApi))]
	public class VatApiDemo : IVatApi
    {
        private readonly IDataRepository dataRepository;
        /// <summary>
        /// Shared by GetRandomValue and the submission fields; the obligations method uses its own
        /// local Random.
        /// </summary>
        private readonly Random random = new Random();

        [ImportingConstructorAttribute]
        public VatApiDemo(IDataRepository dataRepository)
        {
            this.dataRepository = dataRepository;
        }

		/// <summary>
		/// The demo holds no token, so there is nothing to clear.
		/// </summary>
		public void ClearCurrentAuthToken() { }

		public async Task<IEnumerable<HmrcVatLiability>> RetrieveVatLiabilitiesAsync(BusinessEntity client, bool fullSearch)
        {
	        await Task.Delay(500);

	        var liabilities = new List<HmrcVatLiability>();

	        if (client != null)
            {
				var periods = await this.dataRepository.VAT.GetUpdatePeriodsAsync(client.Id);
                var liabs = await this.dataRepository.GetLiabilitiesAsync(client.Id);

                foreach (var period in periods)
                {
                    // A period yields a liability only when it is filed ("F"), positive, and no
                    // stored liability already has the same original amount and due date. The
                    // outstanding amount is set to the full liability.
                    if (period.HmrcStatus == "F" && period.Liability > 0 && liabs.FirstOrDefault(x => x.OriginalAmount == period.Liability && x.Due == period.DueDate) == null)
                    {
	                    var tp = new TaxPeriod() { From = period.PeriodStart, To = period.PeriodEnd };
                        liabilities.Add(new HmrcVatLiability() { Due = period.DueDate, OriginalAmount = period.Liability, OutstandingAmount = period.Liability, Type = "VAT", TaxPeriod = tp});
                    }
                }
            }

				return liabilities;
        }

        public async Task<IEnumerable<HmrcVatObligation>> RetrieveVatObligationsAsync(BusinessEntity client, bool fullSearch, bool ensureIsAuthorised)
        {
			await Task.Delay(750);
            
            if (client != null)
            {
				var periods = await this.dataRepository.VAT.GetUpdatePeriodsAsync(client.Id);

                // If periods exist but any of them is still open ("O"), nothing is generated and
                // the empty list at the end is returned.
                if (periods.Any())
                {
                    if (!periods.Any(x => x.HmrcStatus == "O"))
                    {
                        // The next quarter follows the latest-due period. Its start is the first
                        // of the month three months after that period's start, and its end and due
                        // are month-ends three months after its end and due date. A null due date
                        // falls back to DateTime.MinValue, and with six stored periods the key is
                        // "7".
                        var period = periods.OrderByDescending(x => x.DueDate).First();

                        var nextPeriodEnd = period.PeriodEnd.AddMonths(3);
                        var nextPeriodDue = period.DueDate.GetValueOrDefault().AddMonths(3);

                        var o = new HmrcVatObligation() { PeriodKey = (periods.Count() + 1).ToString() };
                        o.Start = new DateTime(period.PeriodStart.AddMonths(3).Year, period.PeriodStart.AddMonths(3).Month, 1);
                        o.End = new DateTime(nextPeriodEnd.Year, nextPeriodEnd.Month, DateTime.DaysInMonth(nextPeriodEnd.Year, nextPeriodEnd.Month));
                        o.Due = new DateTime(nextPeriodDue.Year, nextPeriodDue.Month, DateTime.DaysInMonth(nextPeriodDue.Year, nextPeriodDue.Month));
                        o.Status = "O";

                        return new List<HmrcVatObligation>() { o };
                    }
                }
                else
                {
                    // start is the last day of the current month. end, one month back, can land on
                    // an earlier day, such as the 30th in a 31-day month, but only its year and
                    // month are used below.
                    var start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    var end = start.AddMonths(-1);
                    var prev = start.AddMonths(-3);

                    // The open quarter covers the three months ending last month and is due on the
                    // last day of this month; run in June, it spans March to May.
                    var ob = new HmrcVatObligation() { PeriodKey = "3" };
                    ob.Start = new DateTime(prev.Year, prev.Month, 1);
                    ob.End = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month));
                    ob.Due = start;
                    ob.Status = "O";

                    var rnd = new Random();

                    // Each older quarter shifts all three anchors back three months and is marked
                    // filed. Its received day is random from 1 to 27 of its due month, because
                    // Next excludes the upper bound.
                    var start2 = start.AddMonths(-3);
                    var end2 = end.AddMonths(-3);
                    var prev2 = prev.AddMonths(-3);

                    var received2 = new DateTime(start2.Year, start2.Month, rnd.Next(1, 28));

					var obs1 = new HmrcVatObligation();
					obs1.PeriodKey = "2";
					obs1.Start = new DateTime(prev2.Year, prev2.Month, 1);
					obs1.End = new DateTime(end2.Year, end2.Month, DateTime.DaysInMonth(end2.Year, end2.Month));
					obs1.Due = new DateTime(start2.Year, start2.Month, DateTime.DaysInMonth(start2.Year, start2.Month));
					obs1.Status = "F";
					obs1.Received = received2;

					var start3 = start2.AddMonths(-3);
                    var end3 = end2.AddMonths(-3);
                    var prev3 = prev2.AddMonths(-3);

                    var received3 = new DateTime(start3.Year, start3.Month, rnd.Next(1, 28));

					var obs = new HmrcVatObligation();
					obs.PeriodKey = "1";
					obs.Start = new DateTime(prev3.Year, prev3.Month, 1);
					obs.End = new DateTime(end3.Year, end3.Month, DateTime.DaysInMonth(end3.Year, end3.Month));
					obs.Due = new DateTime(start3.Year, start3.Month, DateTime.DaysInMonth(start3.Year, start3.Month));
					obs.Status = "F";
					obs.Received = received3;

                    // Returned oldest first, with keys 1, 2 and 3.
                    return new List<HmrcVatObligation>() { obs, obs1, ob};
				}
            }
            
            return new List<HmrcVatObligation>();
        }

		public async Task<IEnumerable<HmrcVatPayment>> RetrieveVatPaymentsAsync(BusinessEntity client, bool fullSearch)
        {
	        await Task.Delay(1000);

			// client is used here without a null check, so it must not be null.
			var liabs = await this.dataRepository.GetLiabilitiesAsync(client.Id);
            var payments = new List<HmrcVatPayment>();

            foreach (var liability in liabs)
            {
                // Each stored liability becomes a payment of its original amount, received the day
                // after it was due; a missing due date falls back to DateTime.MinValue plus one
                // day.
                payments.Add(new HmrcVatPayment { Amount = liability.OriginalAmount, Received = liability.Due.GetValueOrDefault().AddDays(1)});
            }

            return payments;
        }

		public async Task<SubmissionStatus> SubmitVatDetailsForPeriodAsync(BusinessEntity client, int submissionId)
        {
			var rndVal = new List<string> { "", "DD", "BANK" };

			var processingDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            // Yields a 12-digit number in the range from 200000000000 up to but excluding
            // 400000000000.
            var formBundleNumber = GetRandomLong(200000000000, 400000000000, random);
            var indicator = rndVal[random.Next(1, 2)];
            // Takes sixteen hex characters from a 32-character dashless GUID, starting at index 5.
            var charge = System.Guid.NewGuid().ToString("N").Substring(5, 16);

			// The fields are joined into a single-quoted JSON-like string, where the doubled
			// braces are literal braces and +0000 is appended to the timestamp. A fresh GUID is
			// passed alongside it.
			await this.dataRepository.Submissions.UpdateSubmissionStatusAsync(submissionId, $"{{'processingDate': '{processingDate}+0000', 'paymentIndicator': '{indicator}', 'formBundleNumber': '{formBundleNumber}', 'chargeRefNumber': '{charge}'}}", Guid.NewGuid().ToString(), true);

			await Task.Delay(750);
			return SubmissionStatus.Accepted;
        }

        public async Task<HmrcVatPeriod> ViewVATReturnAsync(BusinessEntity client, string periodId)
        {
			await Task.Delay(750);

			var VatSalesAllAreas = GetRandomValue(1001, 50000);
            var VatDueInCOften = GetRandomValue(0, 1000);
            var VatReclaimedCurrPeriod = GetRandomValue(0, 5000);

            // Each tax figure is 20% of its base: the base times 1.2, rounded to two places, minus
            // the base. For 1234.5 that is 1481.40 - 1234.5 = 246.90.
            var VatDueSales = decimal.Round(Math.Round(VatSalesAllAreas * 1.2M,2) - VatSalesAllAreas, 2);
            var VatDueAcquisitions = decimal.Round(Math.Round(VatDueInCOften * 1.2M, 2) - VatDueInCOften, 2);
            var TotalVatDue = decimal.Round(Math.Round(VatDueInCOften * 1.2M, 2) - VatDueInCOften, 2) + decimal.Round(Math.Round(VatSalesAllAreas * 1.2M, 2) - VatSalesAllAreas, 2);


            // NetVatDue is the absolute gap between total due and reclaimed VAT, so it is never
            // negative. The ex-VAT totals are the random bases floored to whole units.
            return new HmrcVatPeriod
            {
                VatDueSales = VatDueSales,
                VatDueAcquisitions = VatDueAcquisitions,
                TotalVatDue = TotalVatDue,
                VatReclaimedCurrPeriod = decimal.Round(Math.Round(VatReclaimedCurrPeriod * 1.2M, 2) - VatReclaimedCurrPeriod, 2),
                NetVatDue = Math.Abs(TotalVatDue - decimal.Round(Math.Round(VatReclaimedCurrPeriod * 1.2M, 2) - VatReclaimedCurrPeriod, 2)),
                TotalValueSalesExVAT = Math.Floor(VatSalesAllAreas),
                TotalValuePurchasesExVAT = Math.Floor(VatReclaimedCurrPeriod),
                TotalValueGoodsSuppliedExVAT = Math.Floor(VatDueInCOften),
                TotalAcquisitionsExVAT = 0,
                Finalised = true
            };
        }

        /// <summary>
        /// Joins a whole part from min up to max - 1 and a fractional part from 0 to 98 as text,
        /// then parses the result; left 412 with right 7 gives "412.7", which parses to 412.7.
        /// </summary>
        private decimal GetRandomValue(int min, int max)
        {
            var left = random.Next(min, max);
            var right = random.Next(99);
            return decimal.Parse($"{left}.{right}");
        }

		/// <summary>
		/// Draws 64 random bits, reduces them modulo the range and takes the absolute value, so the
		/// remainder is below max - min and the result lands from min up to but excluding max.
		/// </summary>
		private long GetRandomLong(long min, long max, Random rand)
		{
			var buf = new byte[8];
			rand.NextBytes(buf);
			var longRand = BitConverter.ToInt64(buf, 0);

			return (Math.Abs(longRand % (max - min)) + min);
		}

        /// <summary>
        /// No headers are checked; the short delay only keeps the call asynchronous.
        /// </summary>
        public async Task ValidateAntiFraudHeadersAsync()
        {
	        await Task.Delay(100);
        }
    }
}
