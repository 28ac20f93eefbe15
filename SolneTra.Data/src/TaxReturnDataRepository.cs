/*
 * Stores and fetches tax return periods and the supplement rows that belong to a period. Writes
 * (delete and save) use a context built with the repository's audit details, while reads use one
 * without. Every method opens and disposes its own context and awaits inside it, so results are
 * fully loaded before disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Data
{
    internal class TaxReturnDataRepository : RepositoryBase, ITaxReturnDataRepository
    {
        private readonly ILogger logger;

        [ImportingConstructor]
        public TaxReturnDataRepository(AuditDetails auditDetails, ILogger logger)
            : base(auditDetails)
        {
            this.logger = logger;
        }

        public async Task DeleteTaxReturnPeriod(TaxReturnPeriodEntity taxReturnPeriod)
        {
            logger.ProcedureInitiated("DeleteTaxReturnPeriod id = {0}", taxReturnPeriod.Id);

            using (var context = new SolneTraContext(auditDetails))
            {
                // Attaching the given entity to a fresh context and then removing it deletes the
                // row by its key without loading it first; the entity's Id must match a stored row
                // for the save to succeed.
                context.TaxReturnPeriods.Attach(taxReturnPeriod);

                context.TaxReturnPeriods.Remove(taxReturnPeriod);

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<TaxReturnPeriodEntity>> GetTaxReturnPeriodsAsync(int clientId, ModuleType moduleType)
        {
            using (var context = new SolneTraContext())
            {
                // Periods of one client and module type, latest PeriodEnd first.
                return await context.TaxReturnPeriods.Where(x => x.ClientId == clientId && x.ModuleType == moduleType).OrderByDescending(y => y.PeriodEnd).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<TaxReturnPeriodEntity> SaveTaxReturnPeriod(TaxReturnPeriodEntity taxReturnPeriod)
        {
            logger.ProcedureInitiated();

            using (var context = new SolneTraContext(auditDetails))
            {
                // A positive Id updates every column of the existing row; otherwise the entity is
                // added. The same instance is returned.
                if (taxReturnPeriod.Id > 0)
                {
                    logger.Info("Update existing tax return period entity");

                    context.Entry(taxReturnPeriod).State = EntityState.Modified;
                }
                else
                {
                    logger.Info("Add new tax return period entity");

                    context.TaxReturnPeriods.Add(taxReturnPeriod);
                }

                await context.SaveChangesAsync().ConfigureAwait(false);

                return taxReturnPeriod;
            }
        }

        public async Task<IList<SupplementDataEntity>> GetTaxReturnSupplementsForPeriod(TaxReturnPeriodEntity periodEntity)
        {
            if (periodEntity==null)
            {
                throw new ArgumentNullException(nameof(periodEntity));
            }

            var supplements = new List<SupplementDataEntity>();

            using (var context = new SolneTraContext())
            {
                // Supplements of the period, ordered by SupplementType with the highest first.
                supplements = await context.SupplementData.Where(x => x.PeriodId == periodEntity.Id).OrderByDescending(y => y.SupplementType).ToListAsync().ConfigureAwait(false);

                // The client must match the period's ClientId and not be flagged deleted; when
                // none matches, client is null and the BusinessEntity check below is false.
                var client = await context.Clients.FirstOrDefaultAsync(x => x.Id == periodEntity.ClientId && !x.IsDeleted).ConfigureAwait(false);

                if (client is BusinessEntity)
                {
                    supplements.FirstOrDefault(x => x.SupplementType == SupplementType.CTTrade);
                }
            }

            return supplements;
        }
    }
}
