/*
 * Lets the user pick a CSV file, reads its first nine rows and finds which column holds the
 * amounts. It then maps rows 0 to 8 onto VAT boxes 1 to 9, validates the summary and saves it.
 * Browse sets Path, and a non-empty Path enables ImportAsync. A successful import stores
 * VatSummary and closes the parent screen with true, while Cancel closes it with false. Every
 * failure in ImportAsync is shown through the messaging service and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ExcelDataReader;
using Microsoft.Win32;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Import.Sage.ViewModels
{
    internal class SummaryImportViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly int periodId;
        private string path;

        public SummaryImportViewModel(IDataRepository dataRepository, IMessagingService messagingService, int periodId)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.periodId = periodId;
        }

        /// <summary>
        /// Caliburn.Micro pairs this guard with ImportAsync by name, so a null or empty Path
        /// disables the import action.
        /// </summary>
        public bool CanImportAsync => !string.IsNullOrEmpty(Path);

        public async Task ImportAsync()
        {
            try
            {
                // Throws if the file is missing or has fewer than 3 fields or 9 rows; the catch
                // below reports it.
                var data = ReadFile(Path);

                // Null means no column passed the box 3, 4 and 5 consistency check.
                var columnIndexForAmounts = GetColumnForAmounts(data);
                if (columnIndexForAmounts.HasValue)
                {
                    var vat = new VatSummaryEntity
                    {
                        VatPeriodId = this.periodId,
                        VatDueSales = GetAmountForBox(data, 0, columnIndexForAmounts.Value),
                        VatDueAcquisitions = GetAmountForBox(data, 1, columnIndexForAmounts.Value),
                        TotalVatDue = GetAmountForBox(data, 2, columnIndexForAmounts.Value),
                        VatReclaimedCurrPeriod = GetAmountForBox(data, 3, columnIndexForAmounts.Value),
                        NetVatDue = SolneTraFunctions.SetVatNetDueAmount(GetAmountForBox(data, 4, columnIndexForAmounts.Value)),
                        TotalValueSalesExVAT = GetAmountForBox(data, 5, columnIndexForAmounts.Value, true),
                        TotalValuePurchasesExVAT = GetAmountForBox(data, 6, columnIndexForAmounts.Value, true),
                        TotalValueGoodsSuppliedExVAT = GetAmountForBox(data, 7, columnIndexForAmounts.Value, true),
                        TotalAcquisitionsExVAT = GetAmountForBox(data, 8, columnIndexForAmounts.Value, true)
                    };

                    var validationErrors = vat.Validate();
                    if (validationErrors.Any())
                    {
                        // Each validation message becomes one inner exception, so the catch below
                        // shows them all together.
                        throw new AggregateException(validationErrors.Select(x => new Exception(x)));
                    }

                    // VatSummary is set only after both saves succeed, so a failed save leaves it
                    // null and the caller gets nothing.
                    await dataRepository.VAT.UpdateVatSummaryAsync(vat);
                    await dataRepository.VAT.AddImportUsageAsync(ImportProcess.Sage);

                    this.VatSummary = vat;

                    // Closing with true gives the dialog result that SageSummaryImport.Import
                    // checks; without a Screen parent nothing closes.
                    if (this.Parent is Screen screen)
                    {
                        screen.TryClose(true);
                    }
                }
                else
                {
                    throw new InvalidOperationException("The import file is not valid (could not establish column index from given data)");
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        public VatSummaryEntity VatSummary { get; private set; }

        public void Browse()
        {
            var fileOpenDlg = new OpenFileDialog
            {
                Filter = "CSV files|*.csv"
            };

            var dlgResult = fileOpenDlg.ShowDialog();
            // Path changes only when the user confirms a file.
            if (dlgResult.HasValue && dlgResult.Value)
            {
                this.Path = fileOpenDlg.FileName;
            }
        }

        public void Cancel()
        {
            if (this.Parent is Screen screen)
            {
                screen.TryClose(false);
            }
        }
        
        public string Path
        {
            get => path;
            set
            {
                // Assigning the same value skips both change notifications.
                if (path == value)
                {
                    return;
                }

                path = value;
                this.NotifyOfPropertyChange(nameof(this.Path));
                // Path change also changes CanImportAsync, so both notifications are needed.
                this.NotifyOfPropertyChange(() => this.CanImportAsync);
            }
        }

        private List<ImportRow> ReadFile(string path)
        {
            var rows = new List<ImportRow>();
            if (!File.Exists(path))
            {
                throw new InvalidOperationException($"File not found '{path}'");
            }
            
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                using (var reader = ExcelReaderFactory.CreateCsvReader(stream))
                {
                    if (reader.FieldCount < 3)
                    {
                        throw new InvalidOperationException("The import file is not valid (expecting a field count of at least 3)");
                    }

                    if (reader.RowCount < 9)
                    {
                        throw new InvalidOperationException("The import file is not valid (expecting a row count of at least 9)");
                    }

                    // Only the first nine rows are kept, one per VAT box; cells are stored as
                    // strings for later parsing.
                    for (var i = 0; i < 9; i++)
                    {
                        if (reader.Read())
                        {
                            var data = new List<string>();
                            for (var col = 0; col < reader.FieldCount; col++)
                            {
                                data.Add(reader.GetString(col));
                            }

                            rows.Add(new ImportRow(data));
                        }
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Scans columns left to right and returns the first one where rows 2, 3 and 4 (boxes 3, 4
        /// and 5) all parse and box 5 equals the gap between boxes 3 and 4. For example, 500, 200
        /// and -300 pass because 500 - 200 = 300 = |-300|. Text columns fail to parse and are
        /// skipped.
        /// </summary>
        private int? GetColumnForAmounts(List<ImportRow> rows)
        {
            int? foundIndex = null;
            try
            {
                // The column count comes from the first row; a shorter later row throws, and the
                // catch turns that into a null result.
                var columnSize = rows[0].RowData.Count;
                for (var i = 0; i < columnSize; i++)
                {
                    var columnValid = true;
                    if (decimal.TryParse(rows[2].RowData[i], out var valueOne) && decimal.TryParse(rows[3].RowData[i], out var valueTwo) && decimal.TryParse(rows[4].RowData[i], out var valueThree))
                    {
                        // The sign of box 5 is ignored, so a refund and an amount due are both
                        // accepted.
                        valueThree = Math.Abs(valueThree);
                        // The difference is taken in whichever direction is non-negative.
                        if (valueTwo > valueOne)
                        {
                            if (valueTwo - valueOne != valueThree)
                            {
                                columnValid = false;
                            }
                        }
                        else
                        {
                            if (valueOne - valueTwo != valueThree)
                            {
                                columnValid = false;
                            }
                        }
                    }
                    else
                    {
                        columnValid = false;
                    }

                    if (columnValid)
                    {
                        foundIndex = i;
                        break;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return foundIndex;
        }

        /// <summary>
        /// Parses the cell for box rowIndex + 1 using the current culture. Box 5 (rowIndex 4) is
        /// made positive. Truncation goes toward zero, so -12.7 becomes -12.
        /// </summary>
        private decimal GetAmountForBox(List<ImportRow> items, int rowIndex, int columnIndex, bool wholePoundOnly = false)
        {
            if (decimal.TryParse(items[rowIndex].RowData[columnIndex], out var value))
            {
                if (rowIndex == 4 && value < 0)
                {
                    value = Math.Abs(value);
                }

                return wholePoundOnly ? decimal.Truncate(value) : value;
            }

            // The message uses the 1-based box number, so rowIndex 5 reports Box 6.
            throw new InvalidOperationException($"Unable to extract a value for Box {rowIndex+1}");
        }
    }

    /// <summary>
    /// Holds the cell strings of one CSV row in file column order.
    /// </summary>
    internal class ImportRow
    {
        public ImportRow(List<string> rowData)
        {
            RowData = rowData;
        }

        public List<string> RowData { get; private set; }
    }
}
