/*
 * Serves as a MEF-exported single entry point to the data layer: it hands out sub-repositories and
 * also runs a few queries of its own directly against SolneTraContext. Each sub-repository is
 * built lazily on first access and receives the same AuditDetails instance, so the client id set
 * through CurrentClientId is state shared by all of them. Each direct method opens its own
 * short-lived context, so no entity tracking carries over between calls. Sync timestamps are keyed
 * by client, module and sync type, while liabilities and payments are inserted only when no
 * matching row already exists.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Repositories;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;

namespace SolneTra.Data
{
    [Export(typeof(IDataRepository))]
    public class DataRepository : IDataRepository
    {
        /// <summary>
        /// Shared by every sub-repository that takes audit details; CurrentClientId reads and
        /// writes its ClientId, so changing it affects all of them at once.
        /// </summary>
        private readonly AuditDetails auditDetails;
        private readonly Lazy<IClientDataRepository> clientDataRepository;
        private readonly Lazy<IVatDataRepository> vatDataRepository;
        private readonly Lazy<IUserDataRepository> userDataRepository;
        private readonly Lazy<ISubmissionDataRepository> submissionDataRepository;
        private readonly Lazy<ISettingDataRepository> settingDataRepository;
        private readonly Lazy<IEntityValidations> entityValidation;
        private readonly Lazy<ITaxReturnDataRepository> taxReturnDataRepository;
        private readonly Lazy<ISelfEmploymentDataRepository> selfEmploymentDataRepository;

        /// <summary>
        /// MEF supplies these services, and the lazy factories capture them for the
        /// sub-repositories that need them. No sub-repository is constructed until its matching
        /// property is first read.
        /// </summary>
        [ImportingConstructor]
        public DataRepository(IPermissionService permissionService, ILicenceService licenceService,  ILogger logger)
        {
            auditDetails = new AuditDetails();
            clientDataRepository = new Lazy<IClientDataRepository>(() => new ClientDataRepository(auditDetails));
            vatDataRepository = new Lazy<IVatDataRepository>(() => new VatDataRepository(auditDetails, logger));
            userDataRepository = new Lazy<IUserDataRepository>(() => new UserDataRepository(auditDetails, permissionService, licenceService));
            submissionDataRepository = new Lazy<ISubmissionDataRepository>(() => new SubmissionDataRepository(auditDetails,logger));
            settingDataRepository = new Lazy<ISettingDataRepository>(() => new SettingDataRepository(auditDetails));
            // Unlike the other factories, this one is not given the shared audit details.
            entityValidation = new Lazy<IEntityValidations>(() => new EntityValidations());
            taxReturnDataRepository = new Lazy<ITaxReturnDataRepository>(() => new TaxReturnDataRepository(auditDetails,logger));
            selfEmploymentDataRepository = new Lazy<ISelfEmploymentDataRepository>(() => new SelfEmploymentDataRepository(auditDetails, logger));
        }

        public async Task<string> GetDatabaseIdAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Looks up the configuration row by primary key 1; if that row is missing, the
                // method returns string.Empty rather than null.
                var dbConfig = await context.DatabaseConfig.FindAsync(1);
                if (dbConfig != null)
                    return dbConfig.DatabaseId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reading a property creates its repository on first use, and later reads return the same
        /// instance for the life of this object.
        /// </summary>
        public IClientDataRepository Clients => clientDataRepository.Value;

        public IVatDataRepository VAT => vatDataRepository.Value;

        public IUserDataRepository Users => userDataRepository.Value;

        public ISubmissionDataRepository Submissions => submissionDataRepository.Value;

        public ISettingDataRepository Settings => settingDataRepository.Value;

        public IEntityValidations EntityValidation => entityValidation.Value;

        public ITaxReturnDataRepository TaxReturns => taxReturnDataRepository.Value;
        public ISelfEmploymentDataRepository SelfEmployment =>selfEmploymentDataRepository.Value;

        public int CurrentClientId
        {
            get => auditDetails.ClientId;
            set => auditDetails.ClientId = value;
        }

        public async Task<DateTime?> GetLastHmrcSyncAsync(int clientId, ModuleType moduleType, ClientHmrcSyncType syncType)
        {
            // Stays null when no record matches the client, module and sync type.
            DateTime? rtn = null;

            using (var context = new SolneTraContext())
            {
                var syncRecord = await context.ClientHmrcSyncs.FirstOrDefaultAsync(x => x.ClientId == clientId && x.ModuleType == moduleType && x.SyncType == syncType).ConfigureAwait(false);
                if (syncRecord != null)
                {
                    rtn = syncRecord.LastHmrcSync;
                }
            }

            return rtn;
        }

        public async Task UpdateLastHmrcSync(int clientId, ModuleType moduleType, ClientHmrcSyncType syncType)
        {
            using (var context = new SolneTraContext())
            {
                // Uses the same three keys as GetLastHmrcSyncAsync, so a later read returns the
                // time written here.
                var syncRecord = await context.ClientHmrcSyncs.FirstOrDefaultAsync(x => x.ClientId == clientId
                                                                               && x.ModuleType == moduleType
                                                                               && x.SyncType == syncType).ConfigureAwait(false);

                if (syncRecord != null)
                {
                    // Stores local time via DateTime.Now, and the explicit IsModified flag makes
                    // sure the column is included in the update.
                    syncRecord.LastHmrcSync = DateTime.Now;
                    context.Entry(syncRecord).Property(x => x.LastHmrcSync).IsModified = true;
                }
                else
                {
                    // The first sync for this combination inserts a new row instead of updating an
                    // existing one.
                    var sync = new ClientHmrcSyncEntity { ClientId = clientId, ModuleType = moduleType, SyncType = syncType, LastHmrcSync = DateTime.Now };
                    context.ClientHmrcSyncs.Add(sync);
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<LiabilityEntity>> GetLiabilitiesAsync(int clientId)
        {
            using (var context = new SolneTraContext())
            {
                // ToListAsync runs the query before the context is disposed, and the results come
                // with the latest due date first.
                return await context.Liabilities.Where(x => x.ClientId == clientId).OrderByDescending(y => y.Due).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task SaveLiabilitiesAsync(IEnumerable<LiabilityEntity> liabilities)
        {
            // A null collection is a no-op, while an empty one just saves no changes.
            if (liabilities == null)
                return;

            using (var context = new SolneTraContext())
            {
                foreach (var liability in liabilities)
                {
                    // A match needs the same client, type and period only. So an incoming
                    // liability whose amounts differ from a stored one with the same period is
                    // skipped, and the stored row is left unchanged. The lookup queries the
                    // database rather than items added earlier in this loop, so two equal items in
                    // one call are both added.
                    var exist = context.Liabilities.FirstOrDefault(x => x.ClientId == liability.ClientId
                        && x.LiabilityType == liability.LiabilityType
                        && x.From == liability.From
                        && x.To == liability.To);

                    if (exist == null)
                    {
                        context.Liabilities.Add(liability);
                    }
                }

                // All new rows are written in a single SaveChangesAsync call at the end.
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<PaymentEntity>> GetPaymentsAsync(int clientId)
        {
            using (var context = new SolneTraContext())
            {
                // The list is materialized before the context is disposed, with the most recently
                // received payment first.
                return await context.Payments
                    .Where(x => x.ClientId == clientId)
                    .OrderByDescending(y => y.Received)
                    .ToListAsync()
                    .ConfigureAwait(false);
            }
        }

        public async Task SavePaymentsAsync(IEnumerable<PaymentEntity> payments)
        {
            if (payments == null)
                return;

            using (var context = new SolneTraContext())
            {
                foreach (var payment in payments)
                {
                    // A payment counts as existing only if client, type, received time and amount
                    // all match. For example, the same payment with a different amount is inserted
                    // as a new row.
                    var exist = context.Payments.FirstOrDefault(x => x.ClientId == payment.ClientId
                        && x.PaymentType == payment.PaymentType
                        && x.Received == payment.Received
                        && x.Amount == payment.Amount);

                    if (exist == null)
                    {
                        context.Payments.Add(payment);
                    }
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }
 
       #region Test

        /// <summary>
        /// Invoke this method if you have any migration problem, this will build database
        /// </summary>
        public void BuildEF()
        {
            using (var context = new SolneTraContext())
            {
                // The discarded query makes the context run against the database before
                // ClearDatabase is called.
                _ = context.Users.FirstOrDefault();
                SolneTraContext.ClearDatabase();
            }
        }
        #endregion

    }
}
