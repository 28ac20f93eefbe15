/*
 * Stores and reads VAT update periods, VAT transactions, VAT summaries, bulk-import history and
 * import-usage counters through Entity Framework, and looks up VAT rates from an in-memory table.
 * Each method creates its own SolneTraContext and disposes it before returning, so entities passed
 * in are attached to a fresh context and entities returned are detached, fully loaded objects or
 * lists. Most write methods build the context with the audit details, while reads and the
 * bulk-import, import-item and usage writes use the parameterless constructor. Transactions link
 * to a period through UpdatePeriodId: one method sets it on given items, one clears it for a
 * period, and period deletion deletes the linked rows outright. Obligation methods keep
 * HmrcPeriodId, due and received dates and HmrcStatus in step, and the monthly reports and the
 * overdue count read those same fields.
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
    /// <summary>
    /// Because every method opens and disposes its own context, the only state shared between calls
    /// is the logger, the audit details passed to the base class and the rate table below.
    /// </summary>
    internal class VatDataRepository : RepositoryBase, IVatDataRepository
    {
        private readonly ILogger logger;
        #region Vat rates
        /// <summary>
        /// Read only by GetTaxRateForDate; all three entries start on the same date and have a null
        /// end, so each applies to every later date and they differ only in VatType and rate.
        /// </summary>
        private readonly List<VatRateEntity> vatRates = new List<VatRateEntity>
        {
            new VatRateEntity(new DateTime(2010, 1, 1), null, VatType.Standard, 20m),
            new VatRateEntity(new DateTime(2010, 1, 1), null, VatType.Reduced, 5m),
            new VatRateEntity(new DateTime(2010, 1, 1), null, VatType.ZeroExcept, decimal.Zero)
        };
        #endregion

        /// <summary>
        /// MEF uses this constructor when composing the repository; the audit details go to the
        /// base class and are later handed to the contexts used for most writes.
        /// </summary>
        [ImportingConstructor]
        public VatDataRepository(AuditDetails auditDetails, ILogger logger)
            : base(auditDetails)
        {
            this.logger = logger;
        }
        /// <summary>
        /// Not async, so a null period throws ArgumentNullException at the call itself rather than
        /// inside the returned task; SaveTransactionAsync, DeleteTransactionAsync and
        /// AddVatPeriodAsync use the same split.
        /// </summary>
        public Task DeleteUpdatePeriodAsync(VatUpdatePeriodEntity period)
        {
            if (period == null)
                throw new ArgumentNullException(nameof(period));

            return DeleteUpdatePeriodInternalAsync(period);
        }

        /// <summary>
        /// Deletes rather than unlinks every transaction tied to the period, then its summary, the
        /// submission and recent rows whose RelatedEntityId equals the period id, and finally the
        /// period; nothing is written until the single SaveChangesAsync at the end, so all
        /// deletions commit together.
        /// </summary>
        private async Task DeleteUpdatePeriodInternalAsync(VatUpdatePeriodEntity period)
        {
            this.logger.ProcedureInitiated("VatUpdatePeriodEntity id = {0}", period.Id);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Look up VAT transactions
                var transactions = context.VatTransactions.Where(x => x.UpdatePeriodId == period.Id);
                // Any() runs one query; when it is true, RemoveRange runs the query again to load
                // the rows it marks as deleted.
                if (transactions.Any())
                {
                    context.VatTransactions.RemoveRange(transactions);
                }
                var vatForm = await context.VatSummaries.FirstOrDefaultAsync(x => x.VatPeriodId == period.Id).ConfigureAwait(false);
                // VAT form needs to cleared as well
                if (vatForm != null)
                {
                    context.VatSummaries.Remove(vatForm);
                }
                // Clear submission log
                var submissions = context.Submissions.Where(x => x.RelatedEntityId == period.Id);
                if (submissions.Any())
                {
                    context.Submissions.RemoveRange(submissions);
                }
                // Clear recents
                var recents = context.UserRecents.Where(x =>
                    x.RelatedEntityId == period.Id);
                if (recents.Any())
                {
                    context.UserRecents.RemoveRange(recents);
                }

                // The period comes from the caller and is not tracked by this new context, so it
                // must be attached before Remove can mark it deleted; only its Id is needed to
                // build the delete.
                context.VatUpdatePeriods.Attach(period);
                context.VatUpdatePeriods.Remove(period);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Rows are fully loaded by ToListAsync before the context is disposed, ordered with the
        /// latest PeriodEnd first.
        /// </summary>
        public async Task<IEnumerable<VatUpdatePeriodEntity>> GetUpdatePeriodsAsync(int clientId)
        {
            using (var context = new SolneTraContext())
            {
                return await context.VatUpdatePeriods
                    .Where(x => x.ClientId == clientId)
                    .OrderByDescending(y => y.PeriodEnd)
                    .ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<VatUpdatePeriodEntity> GetUpdatePeriodAsync(int id)
        {
            using (var context = new SolneTraContext())
            {
                // FindAsync looks up by primary key and yields null when no row has that id.
                return await context.VatUpdatePeriods.FindAsync(id).ConfigureAwait(false);
            }
        }

        public async Task<VatUpdatePeriodEntity> GetUpdatePeriodFromEndDateAsync(int clientId, DateTime endPeriod)
        {
            using (var context = new SolneTraContext())
            {
                // PeriodEnd must equal endPeriod exactly, time of day included; the result is null
                // when nothing matches.
                return await context.VatUpdatePeriods
                    .FirstOrDefaultAsync(x => x.ClientId == clientId && x.PeriodEnd == endPeriod)
                    .ConfigureAwait(false);
            }
        }
        
        public async Task<IEnumerable<VatTransactionEntity>> GetVatTransactionByUpdatePeriodIdAsync(int updatePeriodId)
        {
            using (var context = new SolneTraContext())
            {
                // Latest transaction date first, with Description breaking ties in ascending
                // order.
                return await context.VatTransactions
                    .Where(x => x.UpdatePeriodId == updatePeriodId)
                    .OrderByDescending(x => x.TransactionDate)
                    .ThenBy(y => y.Description)
                    .ToListAsync().ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Returns the client's transactions not yet linked to any period, dated from the day after
        /// the end of the latest earlier unlocked period up to endPeriod inclusive.
        /// </summary>
        public async Task<IEnumerable<VatTransactionEntity>> GetAllAvailableVatTransactionAsync(int clientId, DateTime endPeriod)
        {
            var startPeriod = DateTime.MinValue;
            using (var context = new SolneTraContext())
            {
                // Periods ending before endPeriod are loaded latest first, and the lock check runs
                // on the loaded list, picking the first period that is not locked.
                var last = (await context.VatUpdatePeriods
                    .Where(x => x.ClientId == clientId && x.PeriodEnd < endPeriod)
                    .OrderByDescending(x => x.PeriodEnd)
                    .ToListAsync().ConfigureAwait(false))
                    .FirstOrDefault(x => !x.IsUpdatePeriodLocked);
                if (last != null)
                {
                    // Example: if that period ends on day 31 of a month, the search starts on day
                    // 1 of the next month, keeping PeriodEnd's time of day; with no such period
                    // startPeriod stays DateTime.MinValue, so every unlinked transaction up to
                    // endPeriod is returned.
                    startPeriod = last.PeriodEnd.AddDays(1);
                }
                
                return await context.VatTransactions
                    .Where(x => x.TransactionDate >= startPeriod && x.TransactionDate <= endPeriod 
                        && x.ClientId == clientId && x.UpdatePeriodId == null)
                    .OrderByDescending(x => x.TransactionDate)
                    .ThenBy(y => y.Description)
                    .ToListAsync().ConfigureAwait(false);
            }
        }

        public Task<VatTransactionEntity> SaveTransactionAsync(VatTransactionEntity transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));

            return SaveTransactionInternalAsync(transaction);
        }
        
        private async Task<VatTransactionEntity> SaveTransactionInternalAsync(VatTransactionEntity transaction)
        {
            this.logger.ProcedureInitiated("VatTransactionEntity = {0}", transaction);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // An Id above zero is taken as an existing row and the whole entity is marked
                // Modified, so every mapped column is overwritten with the caller's values; zero
                // or a negative Id inserts a new row.
                if (transaction.Id > 0)
                {
                    this.logger.Info("Update existing VAT transaction entity");
                    context.Entry(transaction).State = EntityState.Modified;
                }
                else
                {
                    this.logger.Info("Add new VAT transaction entity");
                    context.VatTransactions.Add(transaction);
                }
                await context.SaveChangesAsync().ConfigureAwait(false);
                return transaction;
            }
        }
        public Task DeleteTransactionAsync(VatTransactionEntity transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));

            return DeleteTransactionInternalAsync(transaction);
        }

        private async Task DeleteTransactionInternalAsync(VatTransactionEntity transaction)
        {
            this.logger.ProcedureInitiated("VatTransactionEntity id = {0}", transaction.Id);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Attach needs only the key to be set; Remove then marks the entity deleted, so
                // SaveChangesAsync issues a delete by Id.
                context.VatTransactions.Attach(transaction);
                context.VatTransactions.Remove(transaction);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the rate of the first table entry whose type matches and whose range contains
        /// the date; a null date or no match falls back to 20.
        /// </summary>
        public decimal GetTaxRateForDate(DateTime? transactionDate, VatType type)
        {
            this.logger.ProcedureInitiated("TransactionDate = {0}, VatType = {1}", transactionDate, type);
            if (transactionDate.HasValue)
            {
                var rate =
                    vatRates.FirstOrDefault(
                        x => transactionDate >= x.EffectiveFrom && transactionDate <= (x.EffectiveTo ?? DateTime.MaxValue) && x.VatType == type);
                if (rate != null)
                {
                    this.logger.Info("VAT rate found ({0})", rate.Rate);
                    return rate.Rate;
                }
            }
            this.logger.Info("VAT rate not found (default rate return is 20%)");
            // Example: Reduced on a date inside the table's range gives 5, ZeroExcept gives 0, and
            // any type on a date before the entries start gives this 20.
            return 20m;
        }
        
        public async Task UpdatePeriodLiabilityAsync(int periodId, decimal liability)
        {
            this.logger.ProcedureInitiated("periodId = {0}, liability = {1}", periodId, liability);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Find returns a tracked period; the liability is written only when it differs, so
                // an equal value causes no save.
                var period = context.VatUpdatePeriods.Find(periodId);
                if (period != null && period.Liability != liability)
                {
                    period.Liability = liability;
                    context.Entry(period).Property(x => x.Liability).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                    return;
                }
                // Logged both when the value already matches and when no period has that id.
                this.logger.Info("Period liability not updated as it matches");
            }
        }

        /// <summary>
        /// Each item is attached and only UpdatePeriodId is marked modified, so other changed
        /// properties on the items are not saved; a null periodId unlinks them, and a null
        /// collection does nothing, not even logging. Two distinct instances with the same Id make
        /// Attach throw, so the ids must be distinct.
        /// </summary>
        public async Task UpdateVatTransactionsWithPeriodIdAsync(IEnumerable<VatTransactionEntity> items, int? periodId)
        {
            if (items != null)
            {
                this.logger.ProcedureInitiated("VAT Period Id = {0}", periodId);

                using (var context = new SolneTraContext(this.auditDetails))
                {
                    foreach (var item in items)
                    {
                        item.UpdatePeriodId = periodId;
                        context.VatTransactions.Attach(item);
                        context.Entry(item).Property(x => x.UpdatePeriodId).IsModified = true;
                    }
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }
        
        public async Task UpdateVatPeriodStatusAsync(int periodId, PeriodStatus status)
        {
            this.logger.ProcedureInitiated("VAT Period Id = {0}, status = {1}", periodId, status);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Find already tracks the row, so setting Status and marking only that property
                // writes a single column; an unknown id does nothing.
                var item = context.VatUpdatePeriods.Find(periodId);
                if (item != null)
                {
                    item.Status = status;
                    context.VatUpdatePeriods.Attach(item);
                    context.Entry(item).Property(x => x.Status).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        public async Task UpdateVatPeriodDataEntryModeAsync(int periodId, PeriodDataEntryMode dataEntryMode)
        {
            this.logger.ProcedureInitiated("VAT Period Id = {0}, data entry mode = {1}", periodId, dataEntryMode);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Same pattern as the status update: one column is written for a known id, and
                // nothing happens otherwise.
                var item = context.VatUpdatePeriods.Find(periodId);
                if (item != null)
                {
                    item.DataEntryMode = dataEntryMode;
                    context.VatUpdatePeriods.Attach(item);
                    context.Entry(item).Property(x => x.DataEntryMode).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The four obligation fields are written only when at least one differs, but every call on
        /// an existing period still saves.
        /// </summary>
        public async Task UpdateVatPeriodObligationDetailsAsync(int periodId, string periodKey, DateTime periodDue, DateTime? periodRecieved, string status)
        {
            this.logger.ProcedureInitiated("VAT Period Id = {0}", periodId);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                var item = context.VatUpdatePeriods.Find(periodId);
                if (item != null)
                {
                    if (item.HmrcPeriodId != periodKey || item.DueDate != periodDue ||
                        item.ReceivedDate != periodRecieved || item.HmrcStatus != status)
                    {
                        item.HmrcPeriodId = periodKey;
                        item.DueDate = periodDue;
                        item.ReceivedDate = periodRecieved;
                        item.HmrcStatus = status;
                        context.Entry(item).Property(x => x.HmrcPeriodId).IsModified = true;
                        context.Entry(item).Property(x => x.DueDate).IsModified = true;
                        context.Entry(item).Property(x => x.ReceivedDate).IsModified = true;
                        context.Entry(item).Property(x => x.HmrcStatus).IsModified = true;
                    }
                    // Runs even when nothing else changed, so each call on an existing period
                    // records a sync in local time.
                    item.LastHmrcSync = DateTime.Now;
                    context.Entry(item).Property(x => x.LastHmrcSync).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sets HmrcStatus to "F", the value GetUpdatePeriodListForMonthAsync shows as Accepted,
        /// GetObligationCountOverdueAsync excludes, and the monthly stats count under Accepted;
        /// ReceivedDate gets the local time.
        /// </summary>
        public async Task UpdateVatPeriodObligationAsAcceptedAsync(int periodId)
        {
            this.logger.ProcedureInitiated("VAT Period Id = {0}", periodId);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                var item = context.VatUpdatePeriods.Find(periodId);
                if (item != null)
                {
                    item.ReceivedDate = DateTime.Now;
                    item.HmrcStatus = "F";
                    context.Entry(item).Property(x => x.ReceivedDate).IsModified = true;
                    context.Entry(item).Property(x => x.HmrcStatus).IsModified = true;
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        public Task<VatUpdatePeriodEntity> AddVatPeriodAsync(VatUpdatePeriodEntity vatPeriod)
        {
            if (vatPeriod == null)
            {
                // This wrapper throws ArgumentException rather than the ArgumentNullException used
                // by the others.
                throw new ArgumentException("VatUpdatePeriodEntity can not be null");
            }

            return AddVatPeriodInternalAsync(vatPeriod);
        }

        private async Task<VatUpdatePeriodEntity> AddVatPeriodInternalAsync(VatUpdatePeriodEntity vatPeriod)
        {
            this.logger.ProcedureInitiated();

            using (var context = new SolneTraContext(this.auditDetails))
            {
                // Add and save insert the period; the caller's own instance is returned after the
                // context is disposed.
                context.VatUpdatePeriods.Add(vatPeriod);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
            return vatPeriod;
        }

        /// <summary>
        /// Unlinks rather than deletes: the period's transactions are loaded and tracked, their
        /// UpdatePeriodId is cleared, and they are saved; when there are none, no save runs.
        /// </summary>
        public async Task RemoveVatTransactionsPeriodIdAsync(int periodId)
        {
            this.logger.ProcedureInitiated("VAT Period Id = {0}", periodId);

            using (var context = new SolneTraContext(this.auditDetails))
            {
                var transactions = context.VatTransactions.Where(x => x.UpdatePeriodId == periodId);
                if (transactions.Any())
                {
                    await transactions.ForEachAsync(y => y.UpdatePeriodId = null);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Find-or-create: matches first by client and period key, then by exact start and end
        /// dates, and inserts a new period only when both lookups fail.
        /// </summary>
        public async Task<VatUpdatePeriodEntity> GetVatPeriodForObligationAsync(int clientId, string periodKey, DateTime periodStart, DateTime periodEnd)
        {
            this.logger.ProcedureInitiated("Client Id = {1} VAT Period Key = {0}", periodKey, clientId);

            VatUpdatePeriodEntity vatPeriod;
            using (var context = new SolneTraContext(this.auditDetails))
            {
                vatPeriod = await context.VatUpdatePeriods.FirstOrDefaultAsync(
                    x => x.ClientId == clientId && x.HmrcPeriodId == periodKey).ConfigureAwait(false);
                // try to find by start and end dates
                if (vatPeriod == null)
                {
                    // A period found this way keeps its stored HmrcPeriodId; this method does not
                    // write periodKey onto it.
                    vatPeriod = await context.VatUpdatePeriods
                        .FirstOrDefaultAsync(x => x.ClientId == clientId && x.PeriodStart == periodStart && x.PeriodEnd == periodEnd)
                        .ConfigureAwait(false);
                }
                if (vatPeriod == null)
                {
                    vatPeriod = new VatUpdatePeriodEntity { ClientId = clientId, HmrcPeriodId = periodKey, PeriodStart = periodStart, PeriodEnd = periodEnd };
                    context.VatUpdatePeriods.Add(vatPeriod);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
            return vatPeriod;
        }

        /// <summary>
        /// Counts one month of periods, by due date and for clients not marked deleted, under four
        /// labels.
        /// </summary>
        public async Task<IEnumerable<KeyValuePair<string, int>>> GetUpdatePeriodStatsForMonthAsync(int month, int year)
        {
            var list = new List<KeyValuePair<string, int>>();
            using (var context = new SolneTraContext())
            {
                var start = new DateTime(year, month, 1, 0, 0, 0);
                // Example: month 2 of a leap year gives a start on the 1st at 00:00:00 and an end
                // on the 29th at 23:59:59; an invalid month makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                var end = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);
                // Only Status and HmrcStatus are fetched; the counting is done in memory on the
                // loaded list.
                var result = await (from p in context.VatUpdatePeriods
                                    join c in context.Clients
                                    on p.ClientId equals c.Id
                                    where !c.IsDeleted && p.DueDate >= start && p.DueDate <= end
                                    select new { p.Status, p.HmrcStatus })
                                    .ToListAsync().ConfigureAwait(false);
                list.Add(new KeyValuePair<string, int>("Data entry", result.Count(x => x.Status == PeriodStatus.None && x.HmrcStatus == "O")));
                list.Add(new KeyValuePair<string, int>("Finalised", result.Count(x => x.Status == PeriodStatus.Finalised && x.HmrcStatus == "O")));
                // Accepted uses OR while the other labels require HmrcStatus "O", so any row with
                // "F" lands here whatever its Status, and a row matching no label is not counted.
                // Example: rows (None,"O"), (Accepted,"O"), (Finalised,"F") give Data entry 1 and
                // Accepted 2.
                list.Add(new KeyValuePair<string, int>("Accepted", result.Count(x => x.Status == PeriodStatus.Accepted || x.HmrcStatus == "F")));
                list.Add(new KeyValuePair<string, int>("Rejected", result.Count(x => x.Status == PeriodStatus.Rejected && x.HmrcStatus == "O")));
                // Labels with a zero count are dropped, so a month with no matching periods
                // returns an empty list.
                list.RemoveAll(x => x.Value == default(int));
            }
            return list;
        }

        /// <summary>
        /// Uses the same month window and client filter as the stats and returns one row per
        /// period, ordered by ClientName.
        /// </summary>
        public async Task<IEnumerable<ClientPeriodStatus>> GetUpdatePeriodListForMonthAsync(int month, int year)
        {
            using (var context = new SolneTraContext())
            {
                var start = new DateTime(year, month, 1, 0, 0, 0);
                var end = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);
                return await (from p in context.VatUpdatePeriods
                              join c in context.Clients
                              on p.ClientId equals c.Id
                              where !c.IsDeleted && p.DueDate >= start && p.DueDate <= end
                              select new ClientPeriodStatus
                              {
                                  ClientId = c.Id,
                                  PeriodId = p.Id,
                                  ClientName = c is BusinessEntity ? (c as BusinessEntity).ClientName : null,
                                  Title = c is IndividualEntity ? (c as IndividualEntity).Title : null,
                                  FirstName = c is IndividualEntity ? (c as IndividualEntity).FirstName : null,
                                  LastName = c is IndividualEntity ? (c as IndividualEntity).LastName : null,
                                  ClientRef = c.Reference,
                                  Status = p.HmrcStatus == "F" ? PeriodStatus.Accepted : p.Status
                              }).OrderBy(x => x.ClientName).ToListAsync().ConfigureAwait(false);
            }
        }

        public async Task<int> GetObligationCountOverdueAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Counts periods of every client, deleted or not, because there is no join to
                // Clients; DueDate is compared with the current local time.
                return await context.VatUpdatePeriods.CountAsync(x => x.DueDate <= DateTime.Now && x.HmrcStatus != "F")
                    .ConfigureAwait(false);
            }
        }

        public async Task<VatSummaryEntity> GetVatSummaryAsync(int periodId)
        {
            using (var context = new SolneTraContext())
            {
                // The first summary for the period, or null when there is none.
                return await context.VatSummaries.FirstOrDefaultAsync(x => x.VatPeriodId == periodId)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Inserts or updates the summary matched by VatPeriodId; a null summary does nothing.
        /// </summary>
        public async Task UpdateVatSummaryAsync(VatSummaryEntity summary)
        {
            if (summary != null)
            {
                using (var context = new SolneTraContext(this.auditDetails))
                {
                    VatSummaryEntity existing = await context.VatSummaries.FirstOrDefaultAsync(x => x.VatPeriodId == summary.VatPeriodId)
                        .ConfigureAwait(false);
                    // Ensure decimal part removed
                    if (summary.NetVatDue < decimal.Zero)
                    {
                        // NetVatDue is made positive but keeps its decimals, so -150.25 becomes
                        // 150.25.
                        summary.NetVatDue = Math.Abs(summary.NetVatDue);
                    }
                    // Truncate drops the fraction toward zero, so 1234.99 becomes 1234 and -5.7
                    // becomes -5; the VAT amount fields are stored as given.
                    summary.TotalValueSalesExVAT = decimal.Truncate(summary.TotalValueSalesExVAT);
                    summary.TotalValuePurchasesExVAT = decimal.Truncate(summary.TotalValuePurchasesExVAT);
                    summary.TotalValueGoodsSuppliedExVAT = decimal.Truncate(summary.TotalValueGoodsSuppliedExVAT);
                    summary.TotalAcquisitionsExVAT = decimal.Truncate(summary.TotalAcquisitionsExVAT);

                    if (existing == null)
                    {
                        context.VatSummaries.Add(summary);
                    }
                    else
                    {
                        // The adjusted values are copied onto the tracked row, which is then
                        // marked Modified so all its columns are written.
                        existing.NetVatDue = summary.NetVatDue;
                        existing.TotalAcquisitionsExVAT = summary.TotalAcquisitionsExVAT;
                        existing.TotalValueGoodsSuppliedExVAT = summary.TotalValueGoodsSuppliedExVAT;
                        existing.TotalValuePurchasesExVAT = summary.TotalValuePurchasesExVAT;
                        existing.TotalValueSalesExVAT = summary.TotalValueSalesExVAT;
                        existing.TotalVatDue = summary.TotalVatDue;
                        existing.VatDueAcquisitions = summary.VatDueAcquisitions;
                        existing.VatDueSales = summary.VatDueSales;
                        existing.VatReclaimedCurrPeriod = summary.VatReclaimedCurrPeriod;
                        context.Entry(existing).State = EntityState.Modified;
                    }
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }
        
        /// <summary>
        /// Updates the record with the same Id when one exists, copying only the four totals and
        /// the status, and otherwise inserts the given entity; the entity passed in is returned
        /// either way, and null returns null without opening a context.
        /// </summary>
        public async Task<BulkImportHistoryEntity> SaveBulkImportHistoryAsync(BulkImportHistoryEntity entity)
        {
            if (entity != null)
            {
                using (var context = new SolneTraContext())
                {
                    BulkImportHistoryEntity record = await context.BulkImportHistory.FindAsync(entity.Id).ConfigureAwait(false);
                    if (record != null)
                    {
                        record.TotalAccepted = entity.TotalAccepted;
                        record.TotalRejected = entity.TotalRejected;
                        record.TotalRows = entity.TotalRows;
                        record.TotalRowsIgnored = entity.TotalRowsIgnored;
                        record.ImportStatus = entity.ImportStatus;
                        context.Entry(record).Property(x => x.TotalAccepted).IsModified = true;
                        context.Entry(record).Property(x => x.TotalRejected).IsModified = true;
                        context.Entry(record).Property(x => x.TotalRows).IsModified = true;
                        context.Entry(record).Property(x => x.TotalRowsIgnored).IsModified = true;
                        context.Entry(record).Property(x => x.ImportStatus).IsModified = true;
                    }
                    else
                    {
                        context.BulkImportHistory.Add(entity);
                    }
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
            return entity;
        }

        public async Task SaveImportItemDetailAsync(ImportItemDetailEntity entity)
        {
            if (entity != null)
            {
                using (var context = new SolneTraContext())
                {
                    // Always inserts; there is no check for an existing row.
                    context.ImportItemDetails.Add(entity);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        public async Task<IEnumerable<BulkImportHistoryEntity>> GetBulkImportHistoryAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Latest record first, ordered by descending Id.
                return await context.BulkImportHistory.OrderByDescending(x => x.Id)
                    .ToListAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The client join covers only BusinessEntity rows, so an item whose client is an
        /// individual also gets a null ClientName and VATNumber.
        /// </summary>
        public async Task<IEnumerable<VatImportItemDetail>> GetImportItemsAsync(int bulkImportHistoryId)
        {
            using (var context = new SolneTraContext())
            {
                // Left joins: an item whose client or period is gone keeps empty name, VAT number and period end.
                return await (from i in context.ImportItemDetails
                              where i.BulkImportHistoryId == bulkImportHistoryId
                              join c in context.Clients.OfType<BusinessEntity>() on i.ClientId equals c.Id into clients
                              from c in clients.DefaultIfEmpty()
                              join p in context.VatUpdatePeriods on i.PeriodId equals p.Id into periods
                              from p in periods.DefaultIfEmpty()
                              select new VatImportItemDetail { Id = i.Id, BulkImportHistoryId = i.BulkImportHistoryId, ClientId = i.ClientId, PeriodId = i.PeriodId, ClientName = c.ClientName, VATNumber = c.VATNumber, PeriodEnd = (DateTime?)p.PeriodEnd, PeriodStatus = i.PeriodStatus })
                              .ToListAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Increments a per-process counter stored as text in Settings under "ImportProcessCount_"
        /// plus the enum's numeric value; any exception is logged and swallowed, so a failed count
        /// never reaches the caller.
        /// </summary>
        public async Task AddImportUsageAsync(ImportProcess process)
        {
            try
            {
                using (var context = new SolneTraContext())
                {
                    var count = 0;
                    var key = "ImportProcessCount_" + ((int)process).ToString();

                    var entity = await context.Settings.FirstOrDefaultAsync(x => x.SettingKey == key);
                    if (entity != null)
                    {
                        // An unparseable value leaves count at 0, so the counter restarts at 1; a
                        // stored "4" becomes "5".
                        int.TryParse(entity.SettingValue, out count);
                    }
                    count += 1;
                    if (entity == null)
                    {
                        // Create new
                        context.Settings.Add(new SettingEntity { SettingKey = key, SettingValue = count.ToString(), UserId = 0 });
                    }
                    else
                    {
                        entity.SettingValue = count.ToString();
                        context.Entry(entity).Property(x => x.SettingValue).IsModified = true;
                    }
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
            }
        }

        /// <summary>
        /// Builds one "[Name=count]" block per ImportProcess value, in the order Enum.GetValues
        /// returns them, with 0 for a missing or unparseable setting.
        /// </summary>
        public async Task<string> GetImportUsageAsync()
        {
            var sb = new System.Text.StringBuilder();
            try
            {
                using (var context = new SolneTraContext())
                {
                    var types = Enum.GetValues(typeof(ImportProcess));
                    foreach (var type in types)
                    {
                        var count = 0;
                        var key = "ImportProcessCount_" + ((int)type).ToString();

                        var entity = await context.Settings.FirstOrDefaultAsync(x => x.SettingKey == key);
                        if (entity != null)
                        {
                            int.TryParse(entity.SettingValue, out count);
                        }
                        sb.Append(string.Format("[{0}={1}]", type.ToString(), count));
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error, the text built up to that point is still returned, possibly
                // empty.
                this.logger.Error(ex);
            }
            return sb.ToString();
        }
    }
}
