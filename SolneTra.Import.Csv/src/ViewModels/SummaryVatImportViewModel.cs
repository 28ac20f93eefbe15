/*
 * Reads a CSV file chosen by the user into nine box amounts and builds a VatSummaryEntity for the
 * period given at construction. It saves the summary only when validation finds no problems, then
 * closes its parent with true and leaves the saved summary in VatSummary. Any failure, from a
 * missing file to a bad amount or validation messages, is shown through the messaging service, and
 * the screen stays open.
 */
using Caliburn.Micro;
using ExcelDataReader;
using Microsoft.Win32;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Import.Csv.ViewModels
{
    /// <summary>
    /// Reads one period's nine boxes from a CSV file (the last value of each of the first nine rows,
    /// or the values of a single row), validates and saves them as the period's VAT summary.
    /// </summary>
    internal class SummaryVatImportViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly int periodId;
        private string path;

        public SummaryVatImportViewModel(IDataRepository dataRepository, IMessagingService messagingService, int periodId)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.periodId = periodId;
        }

        public VatSummaryEntity VatSummary { get; private set; }

        public bool FirstRowIsHeader { get; set; }

        /// <summary>
        /// Caliburn's guard for ImportAsync: the import is enabled only once a path is set, which
        /// is why the Path setter also raises a change for it.
        /// </summary>
        public bool CanImportAsync => !string.IsNullOrEmpty(Path);

        public string Path
        {
            get => path;
            set
            {
                if (path != value)
                {
                    path = value;
                    NotifyOfPropertyChange(() => Path);
                    NotifyOfPropertyChange(() => CanImportAsync);
                }
            }
        }

        public async Task ImportAsync()
        {
            try
            {
                var box = ReadFile(Path);
                // Box 5 goes through SetVatNetDueAmount, and boxes 6 to 9 are truncated toward
                // zero, so 1234.99 is stored as 1234.
                var vat = new VatSummaryEntity
                {
                    VatPeriodId = periodId,
                    VatDueSales = box[0],
                    VatDueAcquisitions = box[1],
                    TotalVatDue = box[2],
                    VatReclaimedCurrPeriod = box[3],
                    NetVatDue = SolneTraFunctions.SetVatNetDueAmount(box[4]),
                    TotalValueSalesExVAT = decimal.Truncate(box[5]),
                    TotalValuePurchasesExVAT = decimal.Truncate(box[6]),
                    TotalValueGoodsSuppliedExVAT = decimal.Truncate(box[7]),
                    TotalAcquisitionsExVAT = decimal.Truncate(box[8])
                };
                // Each validation message becomes an inner exception, so the displayed error lists
                // them all.
                var validation = vat.Validate();
                if (validation.Any())
                    throw new AggregateException(validation.Select(x => new Exception(x)));

                await dataRepository.VAT.UpdateVatSummaryAsync(vat);
                await dataRepository.VAT.AddImportUsageAsync(ImportProcess.CSV);
                // Set only after a successful save, so callers can read it once the dialog returns
                // true.
                VatSummary = vat;
                if (Parent is Screen screen)
                    screen.TryClose(true);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        public void Browse()
        {
            var dlg = new OpenFileDialog { Filter = "CSV Files|*.csv;" };
            if (dlg.ShowDialog() == true)
                Path = dlg.FileName;
        }

        public void Cancel()
        {
            if (Parent is Screen screen)
                screen.TryClose(false);
        }

        private decimal[] ReadFile(string path)
        {
            if (!File.Exists(path))
                throw new InvalidOperationException($"File not found '{path}'");

            var rows = new List<List<string>>();
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            using (var reader = ExcelReaderFactory.CreateCsvReader(stream))
            {
                // The header is skipped by consuming one record before the loop.
                if (FirstRowIsHeader)
                    reader.Read();
                while (reader.Read())
                {
                    // Blank cells are dropped and rows with no non-blank cell are skipped, so the
                    // remaining values shift left: a row ',Box 1,,250.00' keeps 'Box 1' and
                    // '250.00'.
                    var cells = Enumerable.Range(0, reader.FieldCount).Select(reader.GetString).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                    if (cells.Any())
                        rows.Add(cells);
                }
            }

            // A single non-blank row is taken as the nine boxes in order. Otherwise the last
            // non-blank value of each of the first nine rows is used, so a row 'Box 1, 250.00'
            // gives 250.00 for box 1. Fewer than nine values in either layout fails, and values
            // after the ninth are ignored.
            var values = rows.Count == 1 ? rows[0] : rows.Take(9).Select(x => x.Last()).ToList();
            if (values.Count < 9)
                throw new InvalidOperationException("The import file is not valid (expecting 9 box values, one per row or all in one row)");
            return values.Take(9).Select((x, i) =>
            {
                var amount = SolneTraFunctions.ConvertToMoneyAmount(x);
                // ConvertToMoneyAmount signals unparseable text with decimal.MinValue, which
                // becomes an error naming the box.
                if (amount == decimal.MinValue)
                    throw new InvalidOperationException($"Box {i + 1}: the value of '{x}' is not a valid currency amount");
                return amount;
            }).ToArray();
        }
    }
}
