/*
 * Exposes HMRC sandbox test operations through MEF and keeps test cases in local text files. The
 * importing constructor builds an ApiCore with fresh ApiSystemProperties and the VAT scopes, and
 * both API calls go through that core. Each test case is stored at Tests/{clientId}_{testId}.test,
 * resolved against the current directory, as lines of "key::value". The first line holds the
 * govTestScenario entry, which loading pulls out into the out parameter instead of the route list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Hmrc.Api.Model;

namespace SolneTra.Hmrc.Api
{
    [Export(typeof(ITestApi))]
    class TestApi : ITestApi
    {
        private const string Scope = "read:vat write:vat";
        
        private readonly ApiCore apiCore;
        const string GovTestScenario = "govTestScenario";
        const string TestFolder = "Tests";
        const string Seperator = "::";

        [ImportingConstructor]
        public TestApi(IMessagingService messagingService, IDataRepository dataRepository, ILogger logger, IMailManager mailManager, ILicenceService licenceService)
        {
            // ApiSystemProperties gathers all its machine details here, once per TestApi instance,
            // so every request made through this core carries the same header values.
            apiCore = new ApiCore(messagingService, dataRepository, logger, new ApiSystemProperties(logger, licenceService, dataRepository), Scope);
        }
        
        public async Task<CreateOrganisationResponse> CreateOrganisationsAsync(IEnumerable<string> serviceNames)
        {
            CreateTestUserContent content = new CreateTestUserContent
            {
                ServiceNames = serviceNames
            };

            // Sent without OAuth under API version 1.0. A null response gives null instead of a
            // parsed organisation.
            var response = await apiCore.PostAsyncNoOAuth("create-test-user/organisations", content, "1.0");
            if (response != null)
                return JsonConvert.DeserializeObject<CreateOrganisationResponse>(response);

            return null;
        }

        public async Task<TestFraudPreventionHeadersResponse> TestFraudPreventionHeaders()
        {
            // Unlike organisation creation, this call asks the core to make sure the user is
            // authorised before the request is sent.
            return await apiCore.GetAsync<TestFraudPreventionHeadersResponse>("test/fraud-prevention-headers/validate", ensureIsAuthorised: true);
        }

        public void SaveTestCaseToFile(string clientId, HmrcApiTestId testId, List<KeyValuePair<string, string>> data, string govTestScenario = "")
        {
            SaveTestCase(clientId, testId, data, govTestScenario);
        }

        public void DeleteTestFile(string clientId, HmrcApiTestId testId)
        {
            DeleteTestCase(clientId, testId);
        }

        public static bool DoesTestCaseExist(string clientId, HmrcApiTestId testId)
        {
            return File.Exists(Path.Combine(TestFolder, string.Format("{0}_{1}.test", clientId, testId)));
        }

        /// <summary>
        /// Returns an empty list and a null scenario when the file is missing, so callers cannot
        /// tell a missing file from an empty one.
        /// </summary>
        public static List<KeyValuePair<string, string>> LoadTestCase(string clientId, HmrcApiTestId testId, out string govTestScenario)
        {
            govTestScenario = null;
            List<KeyValuePair<string, string>> route = new List<KeyValuePair<string, string>>();
            string filePath = Path.Combine(TestFolder, string.Format("{0}_{1}.test", clientId, testId));
            if (File.Exists(filePath))
            {
                using (TextReader reader = new StreamReader((filePath)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // With RemoveEmptyEntries, a line with an empty side splits into one token
                        // and is skipped. A saved empty scenario "govTestScenario::" therefore
                        // loads as null, not as "", and a value containing "::" splits into three
                        // tokens and is dropped.
                        string[] token = line.Split(new string[] { Seperator }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (token.Length == 2)
                        {
                            if (token[0].Trim() == GovTestScenario)
                            {
                                govTestScenario = token[1].Trim();
                            }
                            else
                            {
                                route.Add(new KeyValuePair<string, string>(token[0].Trim(), token[1].Trim()));
                            }
                        }
                    }
                }
            }
            return route;
        }

        /// <summary>
        /// Creates the folder when needed, then replaces any existing file. The scenario line is
        /// always written first, even when data is null or empty.
        /// </summary>
        public static void SaveTestCase(string clientId, HmrcApiTestId testId, List<KeyValuePair<string, string>> data, string govTestScenario = "")
        {
            if (!Directory.Exists(TestFolder))
            {
                Directory.CreateDirectory(TestFolder);
            }

            string filePath = Path.Combine(TestFolder, string.Format("{0}_{1}.test", clientId, testId));
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            using (TextWriter writer = new StreamWriter((filePath)))
            {
                writer.WriteLine(GovTestScenario + Seperator + govTestScenario);
                if (data != null && data.Any())
                {
                    foreach (KeyValuePair<string, string> item in data)
                    {
                        writer.WriteLine(item.Key + Seperator + item.Value);
                    }
                    // Leaving early still disposes the writer through the using block, so the file
                    // is flushed and closed.
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing when the file is absent, so deleting twice raises no error.
        /// </summary>
        public static void DeleteTestCase(string clientId, HmrcApiTestId testId)
        {
            string filePath = Path.Combine(TestFolder, string.Format("{0}_{1}.test", clientId, testId));
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
