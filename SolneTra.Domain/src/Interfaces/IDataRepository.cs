using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain.Interfaces.Repositories;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    /// <summary>
    /// Interface to define how Submisison Pro Data Repository will be constructed
    /// </summary>
    public interface IDataRepository
    {
        /// <summary>
        /// Provides access to all Client repository methods
        /// </summary>
        IClientDataRepository Clients { get; }
        /// <summary>
        /// Provides access to all VAT repository methods
        /// </summary>
        IVatDataRepository VAT { get; }
        /// <summary>
        /// Provides access to all User repository methods
        /// </summary>
        IUserDataRepository Users { get; }
        /// <summary>
        /// Provides access to all Submission repository methods
        /// </summary>
        ISubmissionDataRepository Submissions { get; }
        /// <summary>
        /// Provides access to all System Setting repository methods
        /// </summary>
        ISettingDataRepository Settings { get; }
        /// <summary>
        /// Provides access to all Entity validation methods
        /// </summary>
        IEntityValidations EntityValidation { get; }
        /// <summary>
        /// Provides access to all Tax Return Period  repository methods
        /// </summary>
        ITaxReturnDataRepository TaxReturns { get; }

        /// <summary>
        /// Provides access to all Self Employment  repository methods
        /// </summary>
        ISelfEmploymentDataRepository SelfEmployment { get; }

        /// <summary>
        /// The currently selected client
        /// </summary>
        int CurrentClientId { get; set; } 

        /// <summary>
        /// Returns the ID of the database currently in use.
        /// </summary>
        /// <returns>if the database ID can't be determined then message:log.DatabaseIdNotRead id retured, else its the ID to retrieve from Settings table (Default) with key DatabaseID</returns>
        Task<string> GetDatabaseIdAsync();

        /// <summary>
        /// Returns the last time a sync was performed.
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="moduleType">Module</param>
        /// <param name="syncType">Sync type</param>
        /// <returns>Last updated date</returns>
        Task<DateTime?> GetLastHmrcSyncAsync(int clientId, ModuleType moduleType, ClientHmrcSyncType syncType);
        /// <summary>
        /// Updates the last hmrc sync to todays date and time
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="moduleType">Module</param>
        /// <param name="syncType">Sync type</param>
        /// <returns>None</returns>
        Task UpdateLastHmrcSync(int clientId, ModuleType moduleType, ClientHmrcSyncType syncType);

        /// <summary>
        /// Get the liabilities stored for the specific client id
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <returns>Liabilities stored for client</returns>
        Task<IEnumerable<LiabilityEntity>> GetLiabilitiesAsync(int clientId);
        /// <summary>
        /// Saves to the database the liabilities stored for the specific client id
        /// </summary>
        /// <param name="liabilities">Liabilities</param>
        Task SaveLiabilitiesAsync(IEnumerable<LiabilityEntity> liabilities);

        /// <summary>
        /// Get the payments stored for the specific client id
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <returns>Payments stored for client</returns>
        Task<IEnumerable<PaymentEntity>> GetPaymentsAsync(int clientId);
        /// <summary>
        /// Saves to the database the payments stored for the specific client id
        /// </summary>
        /// <param name="payments">Payment</param>
        Task SavePaymentsAsync(IEnumerable<PaymentEntity> payments);

        /// <summary>
        /// Builds the database model; call before any repository is used.
        /// </summary>
        void BuildEF();
    }
}
