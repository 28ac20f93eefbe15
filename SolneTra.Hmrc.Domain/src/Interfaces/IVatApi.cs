/*
 * Declares the VAT operations against HMRC for a client: reading obligations, liabilities,
 * payments and a filed return by period id, submitting a stored submission by id, and checking
 * anti-fraud headers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Models.VAT;

namespace SolneTra.Hmrc.Domain.Interfaces
{
    public interface IVatApi
    {
        Task<IEnumerable<HmrcVatObligation>> RetrieveVatObligationsAsync(BusinessEntity client, bool fullSearch, bool ensureIsAuthorised);
        Task<SubmissionStatus> SubmitVatDetailsForPeriodAsync(BusinessEntity client, int submissionId);
        Task<HmrcVatPeriod> ViewVATReturnAsync(BusinessEntity client, string periodId);
        Task<IEnumerable<HmrcVatLiability>> RetrieveVatLiabilitiesAsync(BusinessEntity client, bool fullSearch);
        Task<IEnumerable<HmrcVatPayment>> RetrieveVatPaymentsAsync(BusinessEntity client, bool fullSearch);
        Task ValidateAntiFraudHeadersAsync();
    }
}
