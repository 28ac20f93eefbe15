/*
 * Domain operations for HMRC VAT work. They finalise a period and submit or reset pending
 * submissions. They also check obligations, liabilities, payments and return details for a client,
 * and report whether data entry is read-only.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    /// <summary>
    /// Interface used to define a Domain Service
    /// </summary>
    public interface IDomainService
    {
        Task<int> FinaliseVatPeriodAsync(VatUpdatePeriodEntity period);

        Task SubmitPendingSubmissionsAsync(IEnumerable<SubmissionEntity> submissions);

        Task ResetPendingSubmissionAsync(SubmissionEntity submission);

        /// <summary>
        /// forceSync and fullSearch also appear on the liability and payment checks; this check
        /// alone adds ensureIsAuthorised.
        /// </summary>
        Task CheckObligationPeriodsAsync(int clientId, bool forceSync, bool fullSearch, bool ensureIsAuthorised);

        Task CheckLiabilitiesAsync(int clientId, bool forceSync, bool fullSearch);

        Task CheckPaymentsAsync(int clientId, bool forceSync, bool fullSearch);

        Task CheckHMRCForVatReturnDetailsAsync(VatUpdatePeriodEntity updatePeriod);
        bool IsDataEntryReadOnly { get; }
    }
}
