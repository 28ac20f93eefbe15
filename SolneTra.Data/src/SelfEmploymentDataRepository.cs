/*
 * Reads and saves self-employment income and expense rows. Both reads filter the shared
 * IncomeAndExpenses set by source id, the SelfEmployment source type and one transaction type, and
 * return the newest date first. Reads use a context without audit details; saves use one given the
 * repository's audit details. Each call opens and disposes its own context, so returned entities
 * are no longer tracked by any context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Repositories;
using SolneTra.Domain.Models;

namespace SolneTra.Data
{
    internal class SelfEmploymentDataRepository : RepositoryBase, ISelfEmploymentDataRepository
    {
        private readonly ILogger logger;

        [ImportingConstructor]
        public SelfEmploymentDataRepository(AuditDetails auditDetails, ILogger logger)
            : base(auditDetails)
        {
            this.logger = logger;
        }

        public async Task<IEnumerable<IncomeAndExpenseEntity>> GetExpensesForSelfEmploymentAsync(int selfEmploymentId)
        {
            using (var context = new SolneTraContext())
            {
                // The query is awaited inside the using block so the list is fully read before the
                // context is disposed.
                return await context.IncomeAndExpenses.Where(x =>
                x.SourceId == selfEmploymentId &&
                x.SourceType == SourceType.SelfEmployment &&
                x.TransactionType == TransactionType.Expense).OrderByDescending(y =>
                y.Date).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<IncomeAndExpenseEntity>> GetIncomeForSelfEmploymentAsync(int selfEmploymentId)
        {
            using (var context = new SolneTraContext())
            {
                return await context.IncomeAndExpenses.Where(x =>
                x.SourceId == selfEmploymentId &&
                x.SourceType == SourceType.SelfEmployment &&
                x.TransactionType == TransactionType.Income).OrderByDescending(y =>
                y.Date).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<IncomeAndExpenseEntity> SaveTransactionAsync(IncomeAndExpenseEntity transaction)
        {
            if (transaction==null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // A null transaction is rejected above before anything is logged or opened.
            logger.ProcedureInitiated("SaveTransactionAsync = {0}", transaction);

            using (var context = new SolneTraContext(auditDetails))
            {
                // A positive Id marks an existing row: the entity is attached as Modified, so
                // every mapped column is written. Zero or a negative Id adds a new row instead.
                if (transaction.Id>0)
                {
                    logger.Info("Update existing Income/Expense transaction entity");

                    context.Entry(transaction).State = EntityState.Modified;
                }
                else
                {
                    logger.Info("Add new Income/Expense transaction entity");

                    context.IncomeAndExpenses.Add(transaction);
                }

                await context.SaveChangesAsync().ConfigureAwait(false);

                // The same instance that was passed in is returned after saving.
                return transaction;
            }
        }
    }
}
