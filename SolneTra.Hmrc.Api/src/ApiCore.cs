/*
 * Sends GET and POST requests to the tax authority's REST API, either with a user OAuth token or
 * with the server token from settings. Initalise picks where the token comes from and where it is
 * saved: the shared settings or one client's own record. The OAuth calls run a loop driven by
 * ApiRunStatus. On each pass EnsureIsAuthorisedAsync gets authToken ready, the request is sent,
 * and ProcessErrorResponseAsync turns a failure into a refresh, a new sign-in, a redirect or an
 * exception. Query parameters stored by SetQueryParameters are kept between calls and added by
 * BuildUri to every later request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Caliburn.Micro;
using Newtonsoft.Json;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Api.Extensions;
using SolneTra.Hmrc.Api.Model;
using SolneTra.Hmrc.Api.ViewModels;
using SolneTra.Hmrc.Api.Views;
using SolneTra.Hmrc.Domain.Exceptions;
using SolneTra.Hmrc.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Models;

namespace SolneTra.Hmrc.Api
{
    internal class ApiCore
    {
        /// <summary>
        /// Steps of the request loops: Normal is the first pass, RefreshToken and RecreateToken ask
        /// EnsureIsAuthorisedAsync for a new token on the next pass, Redirect resends to the
        /// Location header, and Done ends the loop.
        /// </summary>
        private enum ApiRunStatus
        {
            Normal,
            RefreshToken,
            RecreateToken,
            Redirect,
            Done
        }

        /// <summary>
        /// Error status that GetAsync and GetAsyncNoOAuth turn into default(T) instead of an
        /// exception; it is compared after ToUpper, so any casing matches.
        /// </summary>
        private const string NotFound = "NOT_FOUND";
        private const string BaseURI = "https://api.service.hmrc.gov.uk/";
        private const string BaseURISandbox = "https://test-api.service.hmrc.gov.uk/";
        /// <summary>
        /// The same value is sent as redirect_uri in the code exchange and given to the sign-in
        /// window, so the two requests agree.
        /// </summary>
        private const string RedirectURI = "http://localhost:9999";
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly ILogger logger;
        private readonly ApiSystemProperties apiSystemProperties;
        private readonly string scope;
        /// <summary>
        /// Kept across calls: whatever SetQueryParameters last stored is added by BuildUri to every
        /// later request until it is replaced or cleared.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> queryParameters;
        /// <summary>
        /// The token in use, shared by every request method; EnsureIsAuthorisedAsync replaces it
        /// and saves it back to the place Initalise read it from.
        /// </summary>
        private AuthorisationToken authToken;
        /// <summary>
        /// -1 means no client; it is only used to save the token when overrideDefaultAuthToken is
        /// true.
        /// </summary>
        private int clientId = -1;
        private bool overrideDefaultAuthToken = false;

        #region Public
        /// <summary>
        /// scope is the OAuth scope this instance needs; EnsureIsAuthorisedAsync adds it to the
        /// token's scopes when it is missing.
        /// </summary>
        public ApiCore(IMessagingService messagingService, IDataRepository dataRepository, ILogger logger, ApiSystemProperties apiSystemProperties, string scope)
        {
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.logger = logger;
            this.apiSystemProperties = apiSystemProperties;
            this.scope = scope;
            // Starts empty, so BuildUri adds nothing until SetQueryParameters is called.
            queryParameters = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// A null client means the shared token from the settings is used. A client with
        /// OverrideHMRCCredentials set uses its own stored token instead. In that case no token is
        /// held when the client has none stored, so the client signs in for its own.
        /// </summary>
        public void Initalise(ClientEntity client)
        {
            // A null client and a client without OverrideHMRCCredentials both end with
            // overrideDefaultAuthToken false, so both read and save the shared settings token.
            if(client == null)
            {
                clientId = -1;
                overrideDefaultAuthToken = false;
            }
            else
            {
                clientId = client.Id;
                overrideDefaultAuthToken = client.OverrideHMRCCredentials ?? false;
            }

            if (overrideDefaultAuthToken)
            {
                // Cleared first so that a token left from an earlier Initalise call is never used
                // for this client.
                authToken = null;
                if (!string.IsNullOrEmpty(client.AuthToken))
                {
                    authToken = JsonConvert.DeserializeObject<AuthorisationToken>(client.AuthToken);
                }
            }
            else
            {
                authToken = JsonConvert.DeserializeObject<AuthorisationToken>(dataRepository.Settings.AuthToken);
            }

        }
        /// <summary>
        /// Makes sure authToken is usable before a request and saves it whenever it changes. With
        /// RecreateToken or no token, the user signs in again through the browser window. With
        /// RefreshToken, the refresh grant is tried first and sign-in is the fallback. When it ends
        /// without a token, the method throws HmrcApiException if ensureIsAuthorised is set, and
        /// otherwise returns and saves nothing, so the caller can abort quietly.
        /// </summary>
        private async Task EnsureIsAuthorisedAsync(ApiRunStatus apiRunStatus, bool ensureIsAuthorised = true)
        {
            logger.ProcedureInitiated("ApiRunStatus set to - {0}", apiRunStatus);

            // Only a token that changed in this call is saved, which avoids a repository write on
            // every request.
            var updateAuthToken = false;

            // When ensureIsAuthorised is false this branch does nothing, and authToken may stay
            // null; GetAsync checks for that and aborts.
            if (authToken == null || apiRunStatus == ApiRunStatus.RecreateToken)
            {
                if (ensureIsAuthorised)
                {
                    logger.Info("Authorisation token is not set or has expired, attempting to acquire new token");
                    authToken = await GetAuthorisationTokenAsync(RequestAccessCode(scope));
                    updateAuthToken = true;
                }
            }
            else
            {
                // A plain substring test on the scope string: a token with scope "read:vat
                // write:vat" passes for "read:vat", but not for "write:ni".
                if (!authToken.scope.Contains(scope) & ensureIsAuthorised)
                {
                    logger.Info("Authorisation token does not have the required scope, attempting to acquire new token");                    
                    // The new scope is added to the existing scopes so the new token keeps earlier
                    // grants, e.g. "read:vat" plus "write:vat" asks for "read:vat write:vat".
                    authToken = await GetAuthorisationTokenAsync(RequestAccessCode(authToken.scope + " " + scope));
                    updateAuthToken = true;
                }

                // Runs after any scope re-grant above, so a token just obtained in this call can
                // be refreshed straight away.
                if (apiRunStatus == ApiRunStatus.RefreshToken)
                {
                    logger.Info("Attempting to refresh authorisation token");
                    // The refresh result keeps the old scope string, because
                    // GetRefreshAuthorisationTokenAsync copies the scope passed to it onto the new
                    // token.
                    authToken = await GetRefreshAuthorisationTokenAsync(authToken.refresh_token, authToken.scope);
                    if (authToken == null & ensureIsAuthorised)
                    {
                        logger.Info("Authorisation token still not set after refresh request, attempting to acquire new token");
                        // This fallback asks only for this instance's scope, not for the scopes
                        // the old token held.
                        authToken = await GetAuthorisationTokenAsync(RequestAccessCode(scope));
                    }

                    updateAuthToken = true;
                }
            }

            // Checked after every branch, so a cancelled sign-in, a failed code exchange and a
            // failed refresh all end here when authorisation is required.
            if (authToken == null && ensureIsAuthorised)
            {
                throw new HmrcApiException("The required authorisation to complete the requested task was not granted.", true);
            }

            // Saved to the same place Initalise reads from, so the next Initalise for this client
            // or for the shared settings picks up this token.
            if (updateAuthToken && authToken != null)
            {
                if(overrideDefaultAuthToken)
                {
                    await dataRepository.Clients.SetClientAuthTokenAsync(clientId, JsonConvert.SerializeObject(authToken));
                }
                else
                { 
                    await dataRepository.Settings.SaveSettingAsync("AuthToken", JsonConvert.SerializeObject(authToken));
                }
            }
        }        
        /// <summary>
        /// Shows the sign-in window and gives back the access code it collected. Any result other
        /// than an explicit true, including null, gives an empty string, which
        /// GetAuthorisationTokenAsync treats as "no code" and turns into a null token without a
        /// network call.
        /// </summary>
        private string RequestAccessCode(string scope)
        {
            AuthorisationViewModel authReqView = new AuthorisationViewModel(ApiUriToUse, RedirectURI, scope, dataRepository.Settings.HmrcApiConfig.ClientId, logger);
            bool? result;

            using (var clientIdWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ClientId))
            {
                clientIdWrapper.ToString();
            }

            using (var clientSecretWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ClientSecret))
            {
                clientSecretWrapper.ToString();
            }

            result = messagingService.DisplayWindow(authReqView, true);

            if (result.HasValue && result.Value)
                return authReqView.AccessCode;
            else
                return string.Empty;
        }
        /// <summary>
        /// Dev mode sends every call, including the token endpoints, to the sandbox host. A token
        /// from one host is only used against that same host. The HmrcApiUrl app setting, when
        /// set, replaces both hosts.
        /// </summary>
        private string ApiUriToUse
        {
            // Read again on every access, so a change to the app setting or to dev mode applies
            // from the next request on.
            get
            {
                var configured = System.Configuration.ConfigurationManager.AppSettings["HmrcApiUrl"];
                // The configured value is joined to paths by plain concatenation, the same way as
                // the built-in hosts, so it needs the same trailing slash.
                if (!string.IsNullOrEmpty(configured)) return configured;

                if (dataRepository.Settings.IsRunningInDevMode)
                {
                    return BaseURISandbox;
                }
                else
                {
                    return BaseURI;
                }
            }
        }        
        /// <summary>
        /// Swaps an access code for a token with the authorization_code grant. It returns null for
        /// an empty code or a non-success response, and never throws for those cases.
        /// </summary>
        private async Task<AuthorisationToken> GetAuthorisationTokenAsync(string code)
        {
            logger.ProcedureInitiated("Access code set - {0}", !string.IsNullOrEmpty(code));

            if (!string.IsNullOrEmpty(code))
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Accept", "application/vnd.hmrc.1.0+json");
                    using (var clientIdWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ClientId))
                    using (var clientSecretWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ClientSecret))
                    {

                        var requestPairs = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                            new KeyValuePair<string, string>("client_id", clientIdWrapper.ToString()),
                            new KeyValuePair<string, string>("client_secret", clientSecretWrapper.ToString()),
                            new KeyValuePair<string, string>("grant_type", "authorization_code"),
                            new KeyValuePair<string, string>("redirect_uri", RedirectURI),
                            new KeyValuePair<string, string>("code", code) });

                        // The token endpoint is on the same host as the API calls, so the token is
                        // only used against the host that issued it.
                        using (HttpResponseMessage response = await client.PostAsync(ApiUriToUse + "oauth/token", requestPairs))
                        {
                            logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", response.IsSuccessStatusCode);
                            if (response.IsSuccessStatusCode)
                            {
                                return JsonConvert.DeserializeObject<AuthorisationToken>(await response.Content.ReadAsStringAsync());
                            }
                            else
                            {
                                logger.Info("The response returned = [{0}]", response.Content);
                            }
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Gets a new token with the refresh_token grant. It returns null when refreshToken is
        /// empty or the call fails; EnsureIsAuthorisedAsync then falls back to a new sign-in.
        /// </summary>
        private async Task<AuthorisationToken> GetRefreshAuthorisationTokenAsync(string refreshToken, string scope)
        {
            logger.ProcedureInitiated("Refresh token set = {0}, scope = {1}", !string.IsNullOrEmpty(refreshToken), scope);

            AuthorisationToken localAuthToken = null;

            if (!string.IsNullOrEmpty(refreshToken))
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Accept", "application/vnd.hmrc.1.0+json");
                    using (var clientIdWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ClientId))
                    using (var clientSecretWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ClientSecret))
                    {

                        var requestPairs = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                            new KeyValuePair<string, string>("client_id", clientIdWrapper.ToString()),
                            new KeyValuePair<string, string>("client_secret", clientSecretWrapper.ToString()),
                            new KeyValuePair<string, string>("grant_type", "refresh_token"),
                            new KeyValuePair<string, string>("refresh_token", refreshToken) });

                        using (HttpResponseMessage response = await client.PostAsync(ApiUriToUse + "oauth/token", requestPairs))
                        {
                            logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", response.IsSuccessStatusCode);
                            if (response.IsSuccessStatusCode)
                            {
                                localAuthToken = JsonConvert.DeserializeObject<AuthorisationToken>(await response.Content.ReadAsStringAsync());
                                if (localAuthToken != null)
                                {
                                    // Sets the scope to the value passed in, whatever the response
                                    // body held, so the scope check in EnsureIsAuthorisedAsync
                                    // sees the same scopes as before the refresh.
                                    localAuthToken.scope = scope;
                                }
                            }
                            else
                            {
                                // On failure the body is read as text and logged, so the reason
                                // for the refusal is kept.
                                var content = await response.Content.ReadAsStringAsync();
                                logger.Info("Response = {0}", content);
                            }
                        }
                    }
                }
            }

            return localAuthToken;
        }
        /// <summary>
        /// Replaces the stored parameters, never merges with them: a call with no argument or with
        /// null leaves none. A key given twice is added twice here, but BuildUri assigns by key, so
        /// the last value wins.
        /// </summary>
        public void SetQueryParameters(List<KeyValuePair<string, string>> queryStringValues = null)
        {
            queryParameters.Clear();

            if (queryStringValues != null)
            {
                foreach (KeyValuePair<string, string> pair in queryStringValues)
                {
                    logger.Info("Adding query string key={0}, value={1}", pair.Key, pair.Value);
                    queryParameters.Add(pair);
                }
            }
        }
        /// <summary>
        /// Sends an authorised GET and deserializes a success body into T. It returns default(T)
        /// for a NOT_FOUND error or when ensureIsAuthorised is false and no token is held. Other
        /// errors are retried as ProcessErrorResponseAsync directs, or thrown.
        /// </summary>
        public async Task<T> GetAsync<T>(string uri, bool ensureIsAuthorised, string govTestScenario = null, string version = "1.0")
        {
            logger.ProcedureInitiated("URI = '{0}', ensureIsAuthorised = {1}, API Version = {2}", uri, ensureIsAuthorised, version);

            var apiRunStatus = ApiRunStatus.Normal;
            // The loop ends by returning, by throwing, or by reaching Done;
            // ProcessErrorResponseAsync returns Done only for a null response, so here Done comes
            // only from the no-token abort below.
            while (apiRunStatus != ApiRunStatus.Done)
            {
                await EnsureIsAuthorisedAsync(apiRunStatus, ensureIsAuthorised);

                if (authToken == null)
                {
                    apiRunStatus = ApiRunStatus.Done;
                    logger.Info("Aborting Get request as authorisation token is not valid and ensureIsAuthorised is false");
                }
                else
                {
                    // A new HttpClient on each pass means headers from the earlier attempt are not
                    // carried over when AppendHeaders adds them again.
                    using (HttpClient client = new HttpClient())
                    {
                        AppendHeaders(client, version, authToken.access_token, govTestScenario);
                        using (HttpResponseMessage response = await client.GetAsync(BuildUri(uri)))
                        {
                            logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", response.IsSuccessStatusCode);
                            if (response.IsSuccessStatusCode)
                            {
                                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                            }
                            else
                            {
                                logger.Info("The response returned = [{0}]", response.Content);

                                try
                                {
                                    // The new status goes into the next pass: after
                                    // INVALID_CREDENTIALS, EnsureIsAuthorisedAsync gets
                                    // RefreshToken and refreshes. A second INVALID_CREDENTIALS
                                    // while already on RefreshToken is thrown instead of retried.
                                    apiRunStatus = await ProcessErrorResponseAsync(response, apiRunStatus);
                                    if (apiRunStatus == ApiRunStatus.Redirect)
                                    {
                                        // The Location header becomes the uri for the next pass,
                                        // and BuildUri puts the host in front of it again.
                                        uri = response?.Headers?.Location?.ToString();
                                    }
                                }
                                catch (HmrcApiException ex)
                                {
                                    // Status comes from the parsed error body; HmrcApiException
                                    // objects built from a response alone also reach this test.
                                    if (ex.Status.ToUpper() == NotFound)
                                    {
                                        return default(T);
                                    }
                                    else
                                    {
                                        // Anything else!
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached after the no-token abort, so a caller cannot tell it from a NOT_FOUND
            // result.
            return default(T);
        }
        /// <summary>
        /// Sends a GET with the server token from settings as bearer, so no sign-in or token save
        /// ever happens. A RefreshToken or RecreateToken status only resends the same request, and
        /// a second failure with the same status is then thrown.
        /// </summary>
        public async Task<T> GetAsyncNoOAuth<T>(string uri, string govTestScenario = null, string version = "1.0")
        {
            logger.ProcedureInitiated("URI = '{0}', API Version = {1}", uri, version);

            var apiRunStatus = ApiRunStatus.Normal;
            while (apiRunStatus != ApiRunStatus.Done)
            {
                // The server token is read again on each pass and the wrapper is disposed at the
                // end of the pass.
                using (var serverTokenWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ServerToken))
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Accept", "application/vnd.hmrc." + version + "+json");
                    AppendHeaders(client, version, serverTokenWrapper.ToString(), govTestScenario);

                    using (HttpResponseMessage response = await client.GetAsync(BuildUri(uri)))
                    {
                        logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", response.IsSuccessStatusCode);
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            logger.Info("The response returned = [{0}]", response.Content);

                            try
                            {
                                apiRunStatus = await ProcessErrorResponseAsync(response, apiRunStatus);
                                if (apiRunStatus == ApiRunStatus.Redirect)
                                {
                                    uri = response?.Headers?.Location?.ToString();
                                }
                            }
                            catch (HmrcApiException ex)
                            {
                                if (ex.Status.ToUpper() == NotFound)
                                {
                                    return default(T);
                                }
                                else
                                {
                                    // Anything else!
                                    throw;
                                }
                            }
                        }
                    }
                }
            }

            return default(T);
        }
        /// <summary>
        /// Posts content as JSON and returns the success body as text. ensureIsAuthorised keeps its
        /// default of true, so a missing token throws in EnsureIsAuthorisedAsync and authToken is
        /// never null below.
        /// </summary>
        public async Task<string> PostAsync<T>(string uri, T content, string govTestScenario = null, string version = "1.0")
        {
            string response = string.Empty;

            logger.ProcedureInitiated("URI = '{0}', API Version = {1}", uri, version);

            var apiRunStatus = ApiRunStatus.Normal;
            while (apiRunStatus != ApiRunStatus.Done)
            {
                await EnsureIsAuthorisedAsync(apiRunStatus);

                using (HttpClient client = new HttpClient())
                {
                    AppendHeaders(client, version, authToken.access_token, govTestScenario);
                    var requestContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                    
                    using (HttpResponseMessage webResponse = await client.PostAsync(BuildUri(uri), requestContent))
                    {
                        logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", webResponse.IsSuccessStatusCode);
                        if (webResponse.IsSuccessStatusCode)
                        {
                            return await webResponse.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            logger.Info("The response returned = [{0}]", webResponse.Content);

                            // Throws for any error that is not retried, so only a refresh, a new
                            // sign-in or a redirect moves on to the code below.
                            apiRunStatus = await ProcessErrorResponseAsync(webResponse, apiRunStatus);
                            if (apiRunStatus == ApiRunStatus.Redirect)
                            {
                                uri = webResponse?.Headers?.Location?.ToString();
                            }

                            // The error body of a retried attempt is kept in response; a later
                            // successful pass returns its own body instead.
                            var webContent = await webResponse.Content.ReadAsStringAsync();
                            if (!string.IsNullOrEmpty(webContent))
                            {
                                response = webContent;
                            }
                            else
                            {
                                throw new HmrcApiException(webResponse);
                            }
                        }
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Posts the stored JSON of a submission and records the outcome of each attempt on that
        /// submission. It reports Accepted once a pass succeeds; failures go through the same retry
        /// rules as the other POST.
        /// </summary>
        public async Task<SubmissionStatus> PostAsync(string uri, int submissionId, string govTestScenario = null, string version = "1.0")
        {
            logger.ProcedureInitiated("URI = '{0}', API Version = {1}", uri, version);

            SubmissionStatus status = SubmissionStatus.None;

            var apiRunStatus = ApiRunStatus.Normal;
            while (apiRunStatus != ApiRunStatus.Done)
            {
                await EnsureIsAuthorisedAsync(apiRunStatus);

                using (HttpClient client = new HttpClient())
                {
                    AppendHeaders(client, version, authToken.access_token, govTestScenario);
                    // The content is loaded again on each pass, so a retry sends whatever is
                    // stored for the submission at that time.
                    var requestContent = new StringContent(await dataRepository.Submissions.GetSubmissionContentAsync(submissionId), Encoding.UTF8, "application/json");

                    using (HttpResponseMessage webResponse = await client.PostAsync(BuildUri(uri), requestContent))
                    {
                        logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", webResponse.IsSuccessStatusCode);
                        if (webResponse.IsSuccessStatusCode)
                        {
                            // A success stores the response body, the first X-CorrelationId header
                            // value and true against the submission before the loop ends.
                            await dataRepository.Submissions.UpdateSubmissionStatusAsync(submissionId, await webResponse.Content.ReadAsStringAsync(), webResponse.Headers.GetValues("X-CorrelationId").FirstOrDefault(), true);
                            apiRunStatus = ApiRunStatus.Done;
                            status = SubmissionStatus.Accepted;
                        }
                        else
                        {
                            logger.Info("The response returned = [{0}]", webResponse.Content);

                            // The failure is recorded before ProcessErrorResponseAsync runs, so it
                            // is still stored when that call throws.
                            await dataRepository.Submissions.UpdateSubmissionStatusAsync(submissionId, await webResponse.Content.ReadAsStringAsync(), string.Empty, false);

                            apiRunStatus = await ProcessErrorResponseAsync(webResponse, apiRunStatus);
                            // Set even when the loop retries; a later successful pass overwrites
                            // it with Accepted.
                            status = SubmissionStatus.Rejected;
                            if (apiRunStatus == ApiRunStatus.Redirect)
                            {
                                uri = webResponse?.Headers?.Location?.ToString();
                            }
                        }
                    }
                }
            }

            return status;
        }
        /// <summary>
        /// Posts JSON with the server token and no retry loop, no stored query parameters and no
        /// Gov-Client headers, because the relative uri is resolved against BaseAddress. Every
        /// failure gives an empty string: a non-success status, an empty success body, and any
        /// exception, which is caught below and written to the console.
        /// </summary>
        public async Task<string> PostAsyncNoOAuth<T>(string uri, T content, string version = "1.0")
        {
            logger.ProcedureInitiated("URI = '{0}', API Version = {1}", uri, version);

            string response = string.Empty;

            try
            {
                using (HttpClient client = new HttpClient())
                using (var serverTokenWrapper = new SecureStringWrapper(dataRepository.Settings.HmrcApiConfig.ServerToken))
                {
                    client.BaseAddress = new Uri(ApiUriToUse);
                    client.DefaultRequestHeaders.Add("Accept", "application/vnd.hmrc." + version + "+json");
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + serverTokenWrapper.ToString());

                    var requestContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

                    using (HttpResponseMessage webResponse = await client.PostAsync(uri, requestContent))
                    {
                        logger.Info("Does response indicate success, IsSuccessStatusCode = {0}", webResponse.IsSuccessStatusCode);
                        if (webResponse.IsSuccessStatusCode)
                        {
                            var webContent = await webResponse.Content.ReadAsStringAsync();
                            if (!string.IsNullOrEmpty(webContent))
                            {
                                response = webContent;
                            }
                            else
                            {
                                // Thrown inside the try, so it ends up in the catch below and the
                                // caller still gets an empty string.
                                throw new HmrcApiException(webResponse);
                            }
                        }
                        else
                        {
                            logger.Info("The response returned = [{0}]", webResponse.Content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return response;
        }
        /// <summary>
        /// Builds year ranges from 1 April to 31 March, from 2018 up to today, and cuts the last
        /// one off at today's date. For example, on 15 June 2020 it gives 2018-04-01 to 2019-03-31,
        /// then 2019-04-01 to 2020-03-31, then 2020-04-01 to 2020-06-15.
        /// </summary>
        internal List<HmrcApiDateRange> GetApiFullDates()
        {
            var minYear = 2018;
            bool loop = true;
            List<HmrcApiDateRange> ranges = new List<HmrcApiDateRange>();

            while (loop)
            {
                var firstDay = new DateTime(minYear, 04, 01);
                // The pre-increment makes lastDay fall in the next year and also moves the loop on
                // to the next range.
                var lastDay = new DateTime(++minYear, 03, 31);

                // The range that reaches today is the last one, so the loop always ends, after at
                // least one range.
                if (lastDay >= DateTime.Now.Date)
                {
                    lastDay = DateTime.Now.Date;
                    loop = false;
                }

                // If date range becomes the same day (usually on last day of the year on -date-from, subtract day.
                if(firstDay.Date == lastDay.Date)
                {
                    // Only happens when today is 1 April. The last range would then be 1 April to
                    // 1 April, and with this step it runs from 31 March to 1 April.
                    firstDay = firstDay.AddDays(-1);
                }

                ranges.Add(new HmrcApiDateRange(firstDay.ToHmrcDate(), lastDay.ToHmrcDate()));
            }

            return ranges;
        }
        #endregion

        #region Private
        /// <summary>
        /// Joins the current host and uri, then merges in the stored query parameters. For example,
        /// "vat/returns?a=1" with a stored pair ("b","2") ends with "?a=1&amp;b=2".
        /// </summary>
        private string BuildUri(string uri)
        {
            // Port = -1 keeps a default port out of the resulting string; any other port is kept.
            var uriBuilder = new UriBuilder(ApiUriToUse + uri);
            if (uriBuilder.Uri.IsDefaultPort) uriBuilder.Port = -1;

            if (queryParameters != null && queryParameters.Any())
            {
                // Parameters already in uri are kept; a stored parameter with the same key
                // replaces their value.
                var query = HttpUtility.ParseQueryString(uriBuilder.Query);

                foreach (var pair in queryParameters)
                {
                    query[pair.Key] = pair.Value;
                    logger.Info("Adding query parameter [key = {0}, value = {1}]", pair.Key, pair.Value);
                }

                // Built from the name-value collection, so the query string that results is
                // URL-encoded.
                uriBuilder.Query = query.ToString();
            }

            return uriBuilder.ToString();
        }        
        /// <summary>
        /// Turns an error response into the next loop step. INVALID_CREDENTIALS asks for a token
        /// refresh, UNAUTHORIZED asks for a new token, and 301, 302, 303 or 307 asks for a
        /// redirect, each unless it is the step the caller is already on. Anything else is thrown
        /// as HmrcApiException, as is an empty body or a body that cannot be parsed into an error.
        /// </summary>
        private async Task<ApiRunStatus> ProcessErrorResponseAsync(HttpResponseMessage response, ApiRunStatus currentStatus)
        {
            logger.ProcedureInitiated();

            // Stays Done only when response is null; every non-null response either sets a retry
            // status or throws.
            var apiRunStatus = ApiRunStatus.Done;

            if (response != null)
            {
                var content = await response.Content.ReadAsStringAsync();
                logger.Info("Response content = {0}", content);

                // An empty error body can't be sorted into a retry, so it is thrown straight away
                // with the raw response.
                if (string.IsNullOrEmpty(content))
                {
                    throw new HmrcApiException(response);
                }
                else
                {
                    var apiResponse = ExtractErrorResponse(content);

                    if (apiResponse != null)
                    {
                        var apiEx = new HmrcApiException(apiResponse);

                        // These status names are compared as written, case and all, unlike the
                        // NOT_FOUND check in the GET methods.
                        if (apiEx.Status == "INVALID_CREDENTIALS" && currentStatus != ApiRunStatus.RefreshToken)
                        {
                            logger.Info("Invalid credentials, requesting retry with refreshed token");
                            apiRunStatus = ApiRunStatus.RefreshToken;
                        }
                        else if (apiEx.Status == "UNAUTHORIZED" && currentStatus != ApiRunStatus.RecreateToken)
                        {
                            logger.Info("Unauthorised, requesting retry with new token");
                            apiRunStatus = ApiRunStatus.RecreateToken;
                        }
                        else
                        {
                            if (apiEx.Code == 301 || apiEx.Code == 302 || apiEx.Code == 303 || apiEx.Code == 307)
                            {
                                // A redirect is followed at most once in a row; a second redirect
                                // response while already on Redirect is thrown.
                                if (currentStatus != ApiRunStatus.Redirect)
                                {
                                    logger.Info("redirecting to new resource location");
                                    apiRunStatus = ApiRunStatus.Redirect;
                                    return apiRunStatus;
                                }
                            }

                            throw apiEx;
                        }
                    }
                    else
                    {
                        // Reached when ExtractErrorResponse gives null; the numeric status code is
                        // kept in the message.
                        throw new HmrcApiException($"The last API call resulted in a non ‘success status code’ but no futher information was available - StatusCode = {(int)response.StatusCode}");
                    }
                }
            }

            return apiRunStatus;
        }        
        /// <summary>
        /// Picks the error shape by a substring test: any body that contains "statusCode" is read
        /// as the GET error model, and every other body as the POST error model. An empty string
        /// gives null.
        /// </summary>
        private IHmrcErrorResponse ExtractErrorResponse(string jsonResponse)
        {
            IHmrcErrorResponse errResponse = null;

            if (!string.IsNullOrEmpty(jsonResponse))
            {
                if (jsonResponse.Contains("statusCode"))
                {
                    errResponse = JsonConvert.DeserializeObject<HmrcGetErrorResponse>(jsonResponse);
                }
                else
                {
                    errResponse = JsonConvert.DeserializeObject<HmrcPostErrorResponse>(jsonResponse);
                }
            }

            return errResponse;
        }
        /// <summary>
        /// Adds the Accept, bearer token and Gov-Client/Gov-Vendor headers to a fresh client.
        /// Called once per HttpClient, so the Add calls don't build up across retries.
        /// </summary>
        private void AppendHeaders(HttpClient client, string version, string token, string govTestScenario = null)
        {
            client.DefaultRequestHeaders.Add("Accept", "application/vnd.hmrc." + version + "+json");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

            // Gov-Test-Scenario is sent only when a value is given, so normal calls leave it out.
            if (!string.IsNullOrEmpty(govTestScenario))
            {
                client.DefaultRequestHeaders.Add("Gov-Test-Scenario", govTestScenario);
                logger.Info("Added Gov-Test-Scenario header of {0}", govTestScenario);
            }

            // Every value is read from apiSystemProperties on each request, so the properties are
            // read again for every request.
            client.DefaultRequestHeaders.Add("Gov-Client-Connection-Method", apiSystemProperties.ConnectionMethod);
            client.DefaultRequestHeaders.Add("Gov-Client-Device-ID", apiSystemProperties.DeviceId);
            client.DefaultRequestHeaders.Add("Gov-Client-Local-IPs", apiSystemProperties.LocalIP);
            client.DefaultRequestHeaders.Add("Gov-Client-Local-IPs-Timestamp", apiSystemProperties.GetLocalTimeStamp);
            client.DefaultRequestHeaders.Add("Gov-Client-MAC-Addresses", apiSystemProperties.MacAddress);
            client.DefaultRequestHeaders.Add("Gov-Client-Multi-Factor", apiSystemProperties.MultiFactor);
            client.DefaultRequestHeaders.Add("Gov-Client-Screens", apiSystemProperties.ScreensDetails);
            client.DefaultRequestHeaders.Add("Gov-Client-Timezone", apiSystemProperties.LocalTimeZone);
            client.DefaultRequestHeaders.Add("Gov-Client-User-Agent", apiSystemProperties.UserAgent);
            client.DefaultRequestHeaders.Add("Gov-Client-User-IDs", apiSystemProperties.UserId);
            client.DefaultRequestHeaders.Add("Gov-Client-Window-Size", apiSystemProperties.WindowSize);
            client.DefaultRequestHeaders.Add("Gov-Vendor-License-IDs", apiSystemProperties.VendorLicenceId);
            client.DefaultRequestHeaders.Add("Gov-Vendor-Product-Name", apiSystemProperties.ProductName);
            client.DefaultRequestHeaders.Add("Gov-Vendor-Version", apiSystemProperties.VendorVersion);
        }
        #endregion

    }
}
