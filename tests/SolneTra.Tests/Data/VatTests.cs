/*
 * Exercises the VAT repository on a fresh database, where AddClientWithPeriodAsync signs in the
 * owner, saves one business client and adds an open period for the first quarter of 2024, due in
 * May. The tests attach transactions dated up to the period end, store a summary and finalise the
 * period. They also file a bulk import naming one real and one absent client, count May's periods
 * by stage, and look up tax rates by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using Xunit;

namespace SolneTra.Tests.Data
{
    [Collection("Database")]
    public class VatTests : DatabaseTest
    {
        /// <summary>
        /// Returns the saved client and the period as AddVatPeriodAsync gives it back; the tests
        /// pass on its Id and PeriodEnd.
        /// </summary>
        private async Task<(ClientEntity Client, VatUpdatePeriodEntity Period)> AddClientWithPeriodAsync()
        {
            await SignInOwnerAsync();
            var client = await Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789"));
            var period = await Data.VAT.AddVatPeriodAsync(new VatUpdatePeriodEntity { ClientId = client.Id, HmrcPeriodId = "24A1", PeriodStart = new DateTime(2024, 1, 1), PeriodEnd = new DateTime(2024, 3, 31), DueDate = new DateTime(2024, 5, 7), HmrcStatus = "O", DataEntryMode = PeriodDataEntryMode.Transaction });
            return (client, period);
        }

        [Fact]
        public async Task PeriodTransactionsAndSummary_SavedAndReadBack()
        {
            var (client, period) = await AddClientWithPeriodAsync();
            await Data.VAT.SaveTransactionAsync(new VatTransactionEntity { ClientId = client.Id, TransactionType = VatTransactionType.Sale, TransactionDate = new DateTime(2024, 2, 1), Description = "Invoice 1", NetAmount = 100m, VatPaid = 20m, GrossAmount = 120m, VatRate = 20m });
            // Dated 2 April, after the 31 March period end, so it is never among the available
            // transactions and stays unattached.
            await Data.VAT.SaveTransactionAsync(new VatTransactionEntity { ClientId = client.Id, TransactionType = VatTransactionType.Purchase, TransactionDate = new DateTime(2024, 4, 2), Description = "Next quarter", NetAmount = 10m });

            var available = await Data.VAT.GetAllAvailableVatTransactionAsync(client.Id, period.PeriodEnd);
            // Attaching the one available transaction to the period removes it from what is
            // available, so the second read below is empty.
            await Data.VAT.UpdateVatTransactionsWithPeriodIdAsync(available, period.Id);
            // The read-back expects TotalValueSalesExVAT in whole pounds, with 100.99 coming back
            // as 100. It also expects NetVatDue as a positive 20.45, though -20.45 is sent.
            await Data.VAT.UpdateVatSummaryAsync(new VatSummaryEntity { VatPeriodId = period.Id, VatDueSales = 20.45m, TotalVatDue = 20.45m, NetVatDue = -20.45m, TotalValueSalesExVAT = 100.99m });
            await Data.VAT.UpdateVatPeriodStatusAsync(period.Id, PeriodStatus.Finalised);

            Assert.Equal(120m, (await Data.VAT.GetVatTransactionByUpdatePeriodIdAsync(period.Id)).Single().GrossAmount);
            Assert.Empty(await Data.VAT.GetAllAvailableVatTransactionAsync(client.Id, period.PeriodEnd));
            var summary = await Data.VAT.GetVatSummaryAsync(period.Id);
            Assert.Equal((20.45m, 20.45m, 100m), (summary.VatDueSales, summary.NetVatDue, summary.TotalValueSalesExVAT));
            var saved = (await Data.VAT.GetUpdatePeriodsAsync(client.Id)).Single();
            Assert.Equal((PeriodStatus.Finalised, new DateTime(2024, 5, 7)), (saved.Status, saved.DueDate.Value));
        }

        [Fact]
        public async Task BulkImportHistoryAndItems_ReadBackWithClientAndPeriod()
        {
            var (client, period) = await AddClientWithPeriodAsync();
            // The history is saved first so its Id can tag each item, then saved again with the
            // totals. A single row is read back, so the second save updates it.
            var history = await Data.VAT.SaveBulkImportHistoryAsync(new BulkImportHistoryEntity { ImportType = ImportType.VAT, ImportDate = DateTime.Now, TotalRows = 2 });
            await Data.VAT.SaveImportItemDetailAsync(new ImportItemDetailEntity { BulkImportHistoryId = history.Id, ClientId = client.Id, PeriodId = period.Id, PeriodStatus = PeriodStatus.Finalised });
            // Client and period 999 were never created, so this item is expected back as "Not
            // Found!", with no period end and flagged as a deleted client.
            await Data.VAT.SaveImportItemDetailAsync(new ImportItemDetailEntity { BulkImportHistoryId = history.Id, ClientId = 999, PeriodId = 999 });
            history.TotalAccepted = 1;
            history.TotalRejected = 1;
            await Data.VAT.SaveBulkImportHistoryAsync(history);

            var stored = (await Data.VAT.GetBulkImportHistoryAsync()).Single();
            Assert.Equal((2, 1, 1), (stored.TotalRows, stored.TotalAccepted, stored.TotalRejected));
            var items = (await Data.VAT.GetImportItemsAsync(history.Id)).OrderBy(x => x.Id).ToList();
            Assert.Equal(("Acme Ltd", "123456789", period.PeriodEnd, false), (items[0].ClientName, items[0].VATNumber, items[0].PeriodEnd.Value, items[0].IsDeletedClient));
            Assert.Equal(("Not Found!", (DateTime?)null, true), (items[1].ClientName, items[1].PeriodEnd, items[1].IsDeletedClient));
        }

        [Fact]
        public async Task PracticeStats_DataEntryIsAnOpenPeriodNotYetFinalised()
        {
            var (client, period) = await AddClientWithPeriodAsync();
            // An older period that is already Finalised, also due in May 2024; the open,
            // unfinalised first period counts as "Data entry".
            await Data.VAT.AddVatPeriodAsync(new VatUpdatePeriodEntity { ClientId = client.Id, PeriodStart = new DateTime(2023, 10, 1), PeriodEnd = new DateTime(2023, 12, 31), DueDate = new DateTime(2024, 5, 1), HmrcStatus = "O", Status = PeriodStatus.Finalised });

            // Month 5 of 2024 takes both periods by due date, giving a count of one per stage, in
            // the order asserted below.
            var stats = await Data.VAT.GetUpdatePeriodStatsForMonthAsync(5, 2024);

            Assert.Equal(new[] { new KeyValuePair<string, int>("Data entry", 1), new KeyValuePair<string, int>("Finalised", 1) }, stats);
        }

        [Fact]
        public void TaxRate_ZeroRatedIsNilAndUnknownDatesTakeTheStandardRate()
        {
            // On a 2024 date ZeroExcept gives 0 and Reduced gives 5. For 31 December 2009 the test
            // expects the standard 20, even for ZeroExcept.
            Assert.Equal(0m, Data.VAT.GetTaxRateForDate(new DateTime(2024, 2, 1), VatType.ZeroExcept));
            Assert.Equal(5m, Data.VAT.GetTaxRateForDate(new DateTime(2024, 2, 1), VatType.Reduced));
            Assert.Equal(20m, Data.VAT.GetTaxRateForDate(new DateTime(2009, 12, 31), VatType.ZeroExcept));
        }
    }
}
