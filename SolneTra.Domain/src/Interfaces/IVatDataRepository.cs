/*
 * Data access for VAT work: update periods and their transactions, summaries, obligation details,
 * period status and data entry mode. It also covers monthly stats, overdue counts, bulk import
 * history and import usage. Every member returns a Task except GetTaxRateForDate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface IVatDataRepository
    {
        Task DeleteUpdatePeriodAsync(VatUpdatePeriodEntity period);
        Task<IEnumerable<VatUpdatePeriodEntity>> GetUpdatePeriodsAsync(int clientId);

        Task<VatUpdatePeriodEntity> GetUpdatePeriodAsync(int id);

        Task<VatUpdatePeriodEntity> GetUpdatePeriodFromEndDateAsync(int clientId, DateTime endPeriod);

        Task<VatTransactionEntity> SaveTransactionAsync(VatTransactionEntity transaction);

        Task DeleteTransactionAsync(VatTransactionEntity transaction);

        Task<IEnumerable<VatTransactionEntity>> GetVatTransactionByUpdatePeriodIdAsync(int updatePeriodId);

        Task<IEnumerable<VatTransactionEntity>> GetAllAvailableVatTransactionAsync(int clientId, DateTime endPeriod);

        /// <summary>
        /// Accepts a null date; the rate is chosen from both the date and the VatType.
        /// </summary>
        decimal GetTaxRateForDate(DateTime? transactionDate, VatType type);

        Task UpdatePeriodLiabilityAsync(int periodId, decimal liability);

        /// <summary>
        /// periodId is nullable, so the same call can either link the items to a period or pass
        /// null.
        /// </summary>
        Task UpdateVatTransactionsWithPeriodIdAsync(IEnumerable<VatTransactionEntity> items, int? periodId);

        Task UpdateVatPeriodStatusAsync(int periodId, PeriodStatus status);

        Task UpdateVatPeriodDataEntryModeAsync(int periodId, PeriodDataEntryMode dataEntryMode);

        /// <summary>
        /// periodRecieved may be null. status is a plain string, unlike the PeriodStatus enum taken
        /// by UpdateVatPeriodStatusAsync.
        /// </summary>
        Task UpdateVatPeriodObligationDetailsAsync(int periodId, string periodKey, DateTime periodDue, DateTime? periodRecieved, string status);
        Task UpdateVatPeriodObligationAsAcceptedAsync(int periodId);
        Task<VatUpdatePeriodEntity> AddVatPeriodAsync(VatUpdatePeriodEntity vatPeriod);
        Task RemoveVatTransactionsPeriodIdAsync(int periodId);
        /// <summary>
        /// Matches a stored period by client, periodKey, and both the start and end dates.
        /// </summary>
        Task<VatUpdatePeriodEntity> GetVatPeriodForObligationAsync(int clientId, string periodKey, DateTime periodStart, DateTime periodEnd);

        /// <summary>
        /// Get all update periods stats for a month and year
        /// </summary>
        /// <param name="month">Month to search for</param>
        /// <param name="year">Year to search for</param>
        /// <returns>update period (key) and count for type (value)</returns>
        Task<IEnumerable<KeyValuePair<string, int>>> GetUpdatePeriodStatsForMonthAsync(int month, int year);

        /// <summary>
        /// Takes no client id, so the count is not limited to one client.
        /// </summary>
        Task<int> GetObligationCountOverdueAsync();

        Task<VatSummaryEntity> GetVatSummaryAsync(int periodId);

        Task UpdateVatSummaryAsync(VatSummaryEntity summary);

        Task<BulkImportHistoryEntity> SaveBulkImportHistoryAsync(BulkImportHistoryEntity entity);

        Task SaveImportItemDetailAsync(ImportItemDetailEntity entity);

        Task<IEnumerable<BulkImportHistoryEntity>> GetBulkImportHistoryAsync();

        Task<IEnumerable<VatImportItemDetail>> GetImportItemsAsync(int bulkImportHistoryId);

        Task<IEnumerable<ClientPeriodStatus>> GetUpdatePeriodListForMonthAsync(int month, int year);

        /// <summary>
        /// Records one use of an import route; GetImportUsageAsync returns the usage as a single
        /// string.
        /// </summary>
        Task AddImportUsageAsync(ImportProcess process);

        Task<String> GetImportUsageAsync();
    }
}
