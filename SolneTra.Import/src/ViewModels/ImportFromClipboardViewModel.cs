/*
 * Reads nine VAT box values for one period from clipboard text, then builds, validates and saves a
 * VAT summary from them. ImportAsync reads the clipboard and passes the text to ImportTextAsync.
 * ImportTextAsync resets Errors, and ReadClipboard picks a layout and has ExtractBoxValues parse
 * each box, adding messages to Errors instead of stopping. A VatSummaryEntity is built and saved,
 * and the parent screen closed with true, only when Errors is empty and validation passes. Parse
 * errors are shown through DisplayErrors until DismissErrors hides them, and Cancel closes the
 * parent with false.
 */
using Caliburn.Micro;
using SolneTra.Domain.Interfaces;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using SolneTra.Domain.Models;

namespace SolneTra.Import.ViewModels
{
    /// <summary>
    /// Reads nine box values for one period, validates them and saves them as that period's VAT
    /// summary.
    /// </summary>
    internal class ImportFromClipboardViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        /// <summary>
        /// The period the dialog was opened for; it becomes the saved summary's VatPeriodId, so
        /// every import from this instance goes to that one period.
        /// </summary>
        private readonly int periodId;
        /// <summary>
        /// Backing field for DisplayErrors; it stays false until an import finds parse errors.
        /// </summary>
        private bool displayErrors;

        public ImportFromClipboardViewModel(IDataRepository dataRepository, IMessagingService messagingService,
            int periodId)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.periodId = periodId;
        }

        /// <summary>
        /// The clipboard read is kept here so ImportTextAsync works on any string passed in; empty
        /// text leads to the blank-data error.
        /// </summary>
        public Task ImportAsync() => ImportTextAsync(Clipboard.GetText());

        /// <summary>
        /// Imports the given clipboard text (read by ImportAsync).
        /// </summary>
        internal async Task ImportTextAsync(string data)
        {
            Errors = new List<string>();
            // Errors must be set before ReadClipboard, which adds to it.
            decimal[] box = ReadClipboard(data);
            if (!Errors.Any())
            {
                try
                {
                    // Boxes 6 to 9 are already whole numbers from ExtractBoxValues, so Truncate
                    // leaves them unchanged here; box 5 goes through SetVatNetDueAmount before it
                    // is stored.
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
                    var validation = vat.Validate();
                    if (validation.Any())
                    {
                        // All validation messages are raised together so DisplayException can show
                        // every one of them.
                        throw new AggregateException(validation.Select(x => new Exception(x)));
                    }

                    // The summary is saved before the usage record, and VatSummary is set only
                    // after both calls succeed.
                    await dataRepository.VAT.UpdateVatSummaryAsync(vat);
                    await dataRepository.VAT.AddImportUsageAsync(ImportProcess.Clipboard);
                    VatSummary = vat;
                    if (Parent is Screen parent)
                    {
                        parent.TryClose(true);
                    }
                }
                catch (Exception ex)
                {
                    // Validation and repository failures end here: the dialog stays open,
                    // VatSummary is not set by this attempt and Errors is left as it is.
                    messagingService.DisplayException(ex);
                }
            }
            else
            {
                NotifyOfPropertyChange(() => Errors);
                // DisplayErrors raises a change only when its value flips, so a second failed
                // import while errors are already showing relies on the Errors notification above
                // to refresh the list.
                DisplayErrors = true;
            }
        }

        /// <summary>
        /// Null until a save succeeds; VatClipboardImport reads it only after the dialog returns
        /// true.
        /// </summary>
        public VatSummaryEntity VatSummary { get; private set; }

        public void Cancel()
        {
            if (Parent is Screen parent)
            {
                // Closing with false makes VatClipboardImport.Import return null without reading
                // VatSummary.
                parent.TryClose(false);
            }
        }

        public List<string> Errors { get; private set; }

        public bool DisplayErrors
        {
            get => displayErrors;
            set
            {
                if (displayErrors != value)
                {
                    displayErrors = value;
                    NotifyOfPropertyChange(() => DisplayErrors);
                }
            }
        }

        /// <summary>
        /// Hides the error panel only; Errors keeps its messages until the next import replaces the
        /// list.
        /// </summary>
        public void DismissErrors()
        {
            DisplayErrors = false;
        }

        private decimal[] ReadClipboard(string data)
        {
            decimal[] box = new decimal[9];
            if (!string.IsNullOrEmpty(data))
            {
                // Nine or more lines are read as one box per line, in the order Box 1 to 9; any
                // extra lines are ignored.
                string[] text = data.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Only Environment.NewLine separates lines here, and two to eight lines match no
                // layout, so they give the at-least-9 error.
                if (text.Length >= 9)
                {
                    box = ExtractBoxValues(text);
                }
                else if (text.Length == 1)
                {
                    string[] values;
                    string item = text[0];
                    // A single line is split on tabs if it has any, otherwise as comma text, so
                    // 1,2,3,4,5,6,7,8,9 gives nine values and the first nine become the boxes.
                    if (item.Contains("\t"))
                    {
                        values = item.Split(new []{"\t"}, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        values = SplitCommaText(text[0]);
                    }

                    if (values.Length >= 9)
                    {
                        box = ExtractBoxValues(values);
                    }
                    else
                    {
                        Errors.Add(
                            "The import data must contain at least 9 values");
                    }
                }
                else
                {
                    Errors.Add(
                        "The import data must contain at least 9 values");
                }
            }
            else
            {
                Errors.Add(
                    "The import data is blank, please ensure you copy data to memory before attempting the import");
            }

            return box;
        }

        private decimal[] ExtractBoxValues(string[] values)
        {
            decimal[] box = new decimal[9];
            if (values.Length >= 9)
            {
                for (int i = 0; i < 9; i++)
                {
                    try
                    {
                        // Only boxes 6 to 9 (index 5 and up) are truncated to whole pounds.
                        box[i] = GetCurrencyValue(values[i], i >= 5);
                    }
                    catch (Exception ex)
                    {
                        // Box numbers are one-based, so a bad third value is reported as Box 3.
                        // That box stays zero and the loop goes on, so every bad box is reported
                        // in one pass.
                        Errors.Add($"Box {i + 1}: {ex.Message}");
                    }
                }
               
            }

            return box;
        }

        /// <summary>
        /// Returns the parsed amount, truncated toward zero when wholePoundOnly is set, so 123.99
        /// becomes 123 and -12.7 becomes -12.
        /// </summary>
        private decimal GetCurrencyValue(string value, bool wholePoundOnly = false)
        {
            var result = SolneTraFunctions.ConvertToMoneyAmount(value);
            // decimal.MinValue is how ConvertToMoneyAmount signals a value that could not be read.
            if (result == decimal.MinValue)
            {
                throw new ArgumentException($"The value of '{value}' is not a valid currency amount");
            }

            return wholePoundOnly ? decimal.Truncate(result) : result;
        }

        /// <summary>
        /// Same splitter as the bulk dialog: quote characters are removed and empty fields are
        /// dropped.
        /// </summary>
        private string[] SplitCommaText(string value)
        {
            var values = new List<string>();
            bool inString = false;
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(value))
            {
                foreach (char c in value)
                {
                    switch (c)
                    {
                        case '"':
                            // A quote is never kept in the field; it only switches whether a comma
                            // splits fields.
                            inString = !inString;
                            break;
                        case ',':
                            if (!inString)
                            {
                                if (sb.Length > 0)
                                {
                                    values.Add(sb.ToString());
                                    sb.Clear();
                                }
                            }
                            else
                            {
                                sb.Append(c);
                            }

                            break;
                        default:
                            sb.Append(c);
                            break;
                    }
                }

                // The last field has no trailing comma, so it is added here.
                if (sb.Length > 0)
                {
                    values.Add(sb.ToString());
                    sb.Clear();
                }
            }

            return values.ToArray();
        }
    }
}
