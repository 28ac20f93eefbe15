/*
 * Declares test-only operations: creating test organisations for given service names, checking
 * fraud prevention headers, and saving or deleting a file kept per client id and test id.
 */
using SolneTra.Hmrc.Api.Model;

namespace SolneTra.Hmrc.Api
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public enum HmrcApiTestId
    {
        VATObligations,
        SubmitVatReturn,
        VATLiabilities
    }

    public interface ITestApi
    {
        Task<CreateOrganisationResponse> CreateOrganisationsAsync(IEnumerable<string> serviceNames);

        Task<TestFraudPreventionHeadersResponse> TestFraudPreventionHeaders();


        void SaveTestCaseToFile(string clientId, HmrcApiTestId testId, List<KeyValuePair<string, string>> data, string govTestScenario = "");
        void DeleteTestFile(string clientId, HmrcApiTestId testId);
    }
}
