/*
 * Contract for licence management, with no implementation or shared state here. It covers listing
 * licences and invoice details, adding, importing, activating, deactivating and deleting licences,
 * and checks keyed by LicenceType against a user or a set of clients, with
 * SetLicenceItemAsUsedAsync recording use per client.
 */
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces.Services
{
    /// <summary>
    /// A service for licence management
    /// </summary>
    public interface ILicenceService
    {
        Task<string> GetDatabaseIdAsync();
        Task<IEnumerable<LicenceEntity>> GetActiveLicencesAsync();
        Task<IEnumerable<LicenceEntity>> GetNonActiveLicencesAsync();
        Task<IEnumerable<InvoiceDetailsEntity>> GetInvoiceDetailsAsync();
        Task InsertLicenceAsync(LicenceEntity licenceEntity, InvoiceDetailsEntity invoiceDetailsEntity);
        Task<bool> HasLicenceToViewModuleAsync(LicenceType licenceType, int userId);
        Task ActivateLicenceAsync(int licenceId);
        Task DeactivateLicenceAsync(int licenceId);
        Task ImportLicenceAsync(string path);
        /// <summary>
        /// Checks a whole set of client ids at once and returns a LicenceCheckResult, not a bool.
        /// </summary>
        Task<LicenceCheckResult> CanFulfilSubmissionRequestsAsync(IEnumerable<int> clients, LicenceType licenceType);
        Task SetLicenceItemAsUsedAsync(int clientId, LicenceType licenceType);
        Task<bool> CanUserSignInWithCurrentLicenceLimits(LicenceType licenceType, int userId);
        Task CheckForLicenceExpireMessagesAsync(LicenceType licenceType);

        Task DeleteAllAvailableLicencesAsync();
    }
}
