/*
 * Wraps the VAT endpoints for one client business: reading obligations, liabilities, payments and
 * a filed return, posting a return, and checking anti-fraud headers. Every client method first
 * rejects a null client or empty VAT number. It then builds a fresh ApiCore around the shared
 * services, the one ApiSystemProperties instance and the VAT scope, and initialises it with the
 * client. Next it sets query parameters and issues a GET or POST against a path built from the VAT
 * number, asking for version 1.0. Search methods either walk the date windows supplied by the core
 * or use one window computed from today, merging every non-null response into a single list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Threading;
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Api.Extensions;
using SolneTra.Hmrc.Api.Model;
using SolneTra.Hmrc.Domain.Models.VAT;
using TaxPeriod = SolneTra.Hmrc.Domain.Models.VAT.TaxPeriod;
using System.ComponentModel.Composition;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Hmrc.Domain.Interfaces;

namespace SolneTra.Hmrc.Api
{
    /// <summary>
    /// Exported under the plain IVatApi contract, while the demo class uses a named contract, so
    /// importers of the default contract get this class.
    /// </summary>
    [Export(typeof(IVatApi))]
	public class VatApi : IVatApi
    {
        /// <summary>
        /// Passed to every ApiCore built here, asking for read and write VAT access in one
        /// space-separated string.
        /// </summary>
        private const string Scope = "read:vat write:vat";
        private const string ClientError = "Invalid details - either passed in client or client VAT number is not set.";
        private readonly IMailManager mailManager;
        private readonly ILogger logger;
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly ApiSystemProperties apiSystemProperties;

        [ImportingConstructorAttribute]
        public VatApi(IMessagingService messagingService, IDataRepository dataRepository, ILogger logger, IMailManager mailManager, ILicenceService licenceService)
        {
            this.logger = logger;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.mailManager = mailManager;

            // licenceService is used only here and not kept. This one properties object is shared
            // by every call and is also sent in the anti-fraud error mail.
            apiSystemProperties = new ApiSystemProperties(logger, licenceService, dataRepository);
        }


        /// <summary>
        /// Only this method forwards ensureIsAuthorised to GetAsync; the other reads pass false.
        /// </summary>
        public async Task<IEnumerable<HmrcVatObligation>> RetrieveVatObligationsAsync(BusinessEntity client, bool fullSearch, bool ensureIsAuthorised)
        {
	        this.logger.ProcedureInitiated();

	        // Checked before any core is built, so a bad client throws without contacting the API.
	        if (client == null || string.IsNullOrEmpty(client.VATNumber))
		        throw new InvalidOperationException(ClientError);

	        var core = new ApiCore(this.messagingService, this.dataRepository, this.logger, this.apiSystemProperties, Scope);
	        core.Initalise(client);

	        var obligations = new List<HmrcVatObligation>();

	        if (fullSearch)
	        {
		        // Each date window yields its own request. Results accumulate across windows, and
		        // a null response from one window is skipped without ending the loop.
		        var apiDates = core.GetApiFullDates();
				
		        foreach (var d in apiDates)
		        {
			        // The same core serves every iteration, so from and to are set again before
			        // each request.
			        core.SetQueryParameters(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("from", d.From), new KeyValuePair<string, string>("to", d.To) });
			        var result = await core.GetAsync<VatObligationResponse>($"organisations/vat/{client.VATNumber}/obligations", ensureIsAuthorised, null, "1.0");
			        if (result != null)
				        obligations.AddRange(result.Obligations);
		        }
	        }
	        else
	        {
		        // Quick search makes one request over a window that the ObligationFrom and
		        // ObligationTo extensions derive from the current local time.
		        core.SetQueryParameters(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("from", DateTime.Now.ObligationFrom(9)), new KeyValuePair<string, string>("to", DateTime.Now.ObligationTo(2)) });
		        var result = await core.GetAsync<VatObligationResponse>($"organisations/vat/{client.VATNumber}/obligations", ensureIsAuthorised, null, "1.0");
		        if (result != null)
			        obligations.AddRange(result.Obligations);
	        }

			this.logger.Info("RetrieveVatObligationsAsync complete,  response contains {0} item(s)", obligations.Count);
			return obligations;
		}

		/// <summary>
		/// Only the submission id is handed to PostAsync; this method assembles no return body
		/// itself.
		/// </summary>
		public async Task<SubmissionStatus> SubmitVatDetailsForPeriodAsync(BusinessEntity client, int submissionId)
        {
	        logger.ProcedureInitiated();
			
			if (client == null || string.IsNullOrEmpty(client.VATNumber))
				throw new InvalidOperationException(ClientError);

			string testfile = null;
	        var core = new ApiCore(this.messagingService, this.dataRepository, this.logger, apiSystemProperties, Scope);
	        core.Initalise(client);

	        // In dev mode only, a stored test case for this VAT number supplies a file name for
	        // PostAsync; otherwise testfile stays null.
	        if (this.dataRepository.Settings.IsRunningInDevMode && TestApi.DoesTestCaseExist(client.VATNumber, HmrcApiTestId.SubmitVatReturn))
	        {
		        TestApi.LoadTestCase(client.VATNumber, HmrcApiTestId.SubmitVatReturn, out testfile);
	        }

			// No date window applies to a submission, so query parameters are set to null.
			core.SetQueryParameters(null);
	        return await core.PostAsync($"organisations/vat/{client.VATNumber}/returns", submissionId, testfile, "1.0");
        }

        public async Task<HmrcVatPeriod> ViewVATReturnAsync(BusinessEntity client, string periodId)
        {
	        logger.ProcedureInitiated();

	        if (client == null || string.IsNullOrEmpty(client.VATNumber))
		        throw new InvalidOperationException(ClientError);
			
	        var core = new ApiCore(this.messagingService, this.dataRepository, this.logger, apiSystemProperties, Scope);
	        core.Initalise(client);


			core.SetQueryParameters(null);
			// The period key is URL-encoded because it becomes a path segment, where characters
			// such as '/' or '#' would otherwise change the route.
			var period = await core.GetAsync<HmrcVatPeriod>($"organisations/vat/{client.VATNumber}/returns/{System.Web.HttpUtility.UrlEncode(periodId)}", false, null, "1.0");
			
			logger.Info("ViewVATReturnAsync complete, response is {0}", period);

			return period;
		}

		/// <summary>
		/// Same shape as the obligations search, but against the liabilities path and with
		/// authorisation never enforced.
		/// </summary>
		public async Task<IEnumerable<HmrcVatLiability>> RetrieveVatLiabilitiesAsync(BusinessEntity client, bool fullSearch)
        {
	        this.logger.ProcedureInitiated();

	        if (client == null || string.IsNullOrEmpty(client.VATNumber))
		        throw new InvalidOperationException(ClientError);

	        var liabilities = new List<HmrcVatLiability>();

	        var core = new ApiCore(this.messagingService, this.dataRepository, this.logger, apiSystemProperties, Scope);
	        core.Initalise(client);

	        if (fullSearch)
	        {
		        var apiDates = core.GetApiFullDates();
				
		        foreach (var d in apiDates)
		        {
			        core.SetQueryParameters(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("from", d.From), new KeyValuePair<string, string>("to", d.To) });
			        var result = await core.GetAsync<VatLiabilitiesResponse>($"organisations/vat/{client.VATNumber}/liabilities", false, null, "1.0");
			        if (result != null)
				        liabilities.AddRange(result.Liabilities);
		        }
	        }
	        else
	        {
		        // Quick search runs from LiabilitiesFrom(10) up to today's date, formatted by
		        // ToHmrcDate.
		        core.SetQueryParameters(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("from", DateTime.Now.LiabilitiesFrom(10)), new KeyValuePair<string, string>("to", DateTime.Now.Date.ToHmrcDate()) });
		        var result = await core.GetAsync<VatLiabilitiesResponse>($"organisations/vat/{client.VATNumber}/liabilities", false, null, "1.0");
		        if (result != null)
			        liabilities.AddRange(result.Liabilities);
	        }

			this.logger.Info("RetrieveVatLiabilitiesAsync complete, response contains {0} item(s)", liabilities.Count);
			return liabilities;
		}

		public async Task<IEnumerable<HmrcVatPayment>> RetrieveVatPaymentsAsync(BusinessEntity client, bool fullSearch)
        {
	        this.logger.ProcedureInitiated();

	        if (client == null || string.IsNullOrEmpty(client.VATNumber))
		        throw new InvalidOperationException(ClientError);

	        var core = new ApiCore(this.messagingService, this.dataRepository, this.logger, apiSystemProperties, Scope);
	        core.Initalise(client);

	        var payments = new List<HmrcVatPayment>();

			if (fullSearch)
	        {
		        var apiDates = core.GetApiFullDates();
				
		        foreach (var d in apiDates)
		        {
			        core.SetQueryParameters(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("from", d.From), new KeyValuePair<string, string>("to", d.To) });
			        var result = await core.GetAsync<VatPaymentsResponse>($"organisations/vat/{client.VATNumber}/payments", false, null, "1.0");
			        if (result != null)
				        payments.AddRange(result.Payments);
		        }
	        }
	        else
	        {
		        // Uses the same quick-search window as the liabilities call, so both lists cover
		        // the same span.
		        core.SetQueryParameters(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("from", DateTime.Now.LiabilitiesFrom(10)), new KeyValuePair<string, string>("to", DateTime.Now.Date.ToHmrcDate()) });
		        var result = await core.GetAsync<VatPaymentsResponse>($"organisations/vat/{client.VATNumber}/payments", false, null, "1.0");
		        if (result != null)
			        payments.AddRange(result.Payments);
	        }

			this.logger.Info("RetrieveVatPaymentsAsync complete, response contains {0} item(s)", payments.Count);
			return payments;
        }

        /// <summary>
        /// Checks the headers against the validation test endpoint. Errors in the response are
        /// mailed together with any warnings, while warnings alone send nothing.
        /// </summary>
        public async Task ValidateAntiFraudHeadersAsync()
        {
	        // The whole check is wrapped so that any failure, mailing included, is swallowed and
	        // the caller never sees an exception.
	        try
	        {
		        var hc = new ApiCore(this.messagingService, this.dataRepository, this.logger, apiSystemProperties, Scope);
		        // Initialised with null because the test endpoint needs no client VAT number.
		        hc.Initalise(null);

		        // ConfigureAwait(false) lets the rest of the method continue off the calling
		        // thread's context.
		        var response = await hc.GetAsync<TestFraudPreventionHeadersResponse>("test/fraud-prevention-headers/validate", false, null, "1.0").ConfigureAwait(false);
		        if (response != null)
		        {
			        if (response.Errors != null && response.Errors.Any())
			        {
				        var dbid = await this.dataRepository.GetDatabaseIdAsync().ConfigureAwait(false);

						var errors = new List<KeyValuePair<string, string>>();
						var warnings = new List<KeyValuePair<string, string>>();

						foreach (var error in response.Errors)
				        {
							errors.Add(new KeyValuePair<string, string>(error.Code, GetMessage(error)));
						}

						// Warnings can be null even when errors exist, so they are checked on
						// their own.
						if (response.Warnings != null)
						{
							foreach (var war in response.Warnings)
							{
								warnings.Add(new KeyValuePair<string, string>(war.Code, GetMessage(war)));
							}
						}

				        await this.mailManager.MailAntiFraudErrorsAsync(this.dataRepository.Users.LoggedInUser.DisplayName, dbid, this.apiSystemProperties.ToKeyValuePairs(), errors, warnings).ConfigureAwait(false);
			        }

			        // Any non-null response, with or without errors, pushes the next check one
			        // month out. A null response or an exception leaves the date unchanged, so the
			        // check runs again.
			        this.dataRepository.Settings.SetAntiFraudHeaderNextCheckDate(DateTime.Now.AddMonths(1));
		        }
	        }
			catch { }
        }

        /// <summary>
        /// Formats the message followed by its headers in brackets. For example, message "Missing"
        /// with headers A and B gives "Missing [A, B]"; null headers give "Missing []" and null
        /// details give an empty string.
        /// </summary>
        private string GetMessage(ItemDetails details)
        {
			var message = string.Empty;

	        if (details != null)
	        {
		        var headers = string.Empty;

		        if (details.Headers != null)
			        headers = string.Join(", ", details.Headers);

		        message = details.Message + " [" + headers + "]";
			}

	        return message;
        }
    }
}
