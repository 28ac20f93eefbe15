/*
 * Turns VAT return rows pasted from the clipboard into ImportPeriodItem objects, collecting every
 * problem in Errors instead of stopping at the first bad value. Import splits the text into lines
 * and hands each to ReadLine, which splits on tabs or, failing that, on commas outside double
 * quotes via SplitCommaText. ReadLine then parses the period end date and nine box amounts through
 * ExtractBoxValues and GetCurrencyValue. With no errors the parent screen is closed with a true
 * result; otherwise a change notice on Errors lets the view show them. Each call replaces both
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Models;
using SolneTra.Import.Models;

namespace SolneTra.Import.ViewModels
{
    internal class BulkVatImportFromClipboardViewModel : Screen
    {
        private readonly IMessagingService messagingService;

        public BulkVatImportFromClipboardViewModel(IMessagingService messagingService)
        {
            this.messagingService = messagingService;
        }

        public List<string> Errors { get; private set; }

        public List<ImportPeriodItem> ImportDetails { get; private set; }

        public void Import()
        {
            Errors = new List<string>();
            ImportDetails = new List<ImportPeriodItem>();
            var data = Clipboard.GetText();
            if (!string.IsNullOrEmpty(data))
            {
                if (!Errors.Any())
                {
                    try
                    {
                        // The clipboard text is split into lines first, and each line is then
                        // read as one row.
                        string[] results = data.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string item in results)
                        {
                            // ReadLine returns null for rows with too few values, so such rows are
                            // left out of ImportDetails while their error is still recorded.
                            ImportPeriodItem period = ReadLine(item);
                            if(period != null) ImportDetails.Add(period);
                        }

                        if (!Errors.Any())
                        {
                            // Closing goes through the parent, so when Parent is not a Screen a
                            // successful import leaves the dialog open.
                            if (Parent is Screen parent)
                            {
                                parent.TryClose(true);
                            }
                        }
                        else
                        {
                            NotifyOfPropertyChange(() => Errors);
                        }

                    }
                    catch (Exception ex)
                    {
                        messagingService.DisplayException(ex);
                    }
                }
                else
                {
                    NotifyOfPropertyChange(() => Errors);
                }
            }
            else
            {
                Errors.Add(
                    "The import data is blank, please ensure you copy data to memory before attempting the import");
                NotifyOfPropertyChange(() => Errors);
            }
        }

        public void Cancel()
        {
            if (Parent is Screen parent)
            {
                parent.TryClose(false);
            }
        }

        private ImportPeriodItem ReadLine(string line)
        {
            ImportPeriodItem period = null;
            if (!string.IsNullOrEmpty(line))
            {
                string[] values;
                if (line.Contains("\t"))
                {
                    // Empty cells are dropped, so a blank cell shifts later columns left: "A\t\t1"
                    // yields ["A","1"].
                    values = line.Split(new []{"\t"}, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    values = SplitCommaText(line);
                }
                // The first two columns are the VAT number and the period end, and the next nine
                // are the boxes; any columns past the eleventh are ignored.
                if (values.Length >= 11)
                {
                    period = new ImportPeriodItem();
                    period.VATNumber = values[0];
                    // Parsing uses the current culture; on failure PeriodEnd keeps its default
                    // value, but the row is still returned with the error logged.
                    if (DateTime.TryParse(values[1], out var periodEnd))
                    {
                        period.PeriodEnd = periodEnd;
                    }
                    else
                    {
                        Errors.Add($"Cannot convert the period end date of {values[1]} to a valid date object");
                    }

                    decimal[] box = ExtractBoxValues(values);
                    period.Box1 = box[0];
                    period.Box2 = box[1];
                    period.Box3 = box[2];
                    period.Box4 = box[3];
                    period.Box5 = box[4];
                    period.Box6 = box[5];
                    period.Box7 = box[6];
                    period.Box8 = box[7];
                    period.Box9 = box[8];
                }
                else
                {
                    Errors.Add(
                        "The import data must contain at least 11 values");
                }
            }
            else
            {
                Errors.Add(
                    "The import data is blank, please ensure you copy data to memory before attempting the import");
            }

            return period;
        }

        private decimal[] ExtractBoxValues(string[] values)
        {
            decimal[] box = new decimal[9];
            if (values.Length >= 11)
            {
                // Columns 2 to 10 fill box[0] to box[8], and the message uses i - 1, so a bad
                // value in column 2 is reported as "Box 1".
                for (int i = 2; i < 11; i++)
                {
                    try
                    {
                        box[i - 2] = GetCurrencyValue(values[i]);
                    }
                    catch (Exception ex)
                    {
                        // A failed value leaves its box at zero, and parsing continues so every
                        // bad box is reported in one pass.
                        Errors.Add($"Box {i - 1}: {ex.Message}");
                    }
                }

            }

            return box;
        }

        private decimal GetCurrencyValue(string value)
        {
            // Parentheses are allowed, so under a culture with comma grouping and a dot decimal,
            // "(1,234.50)" parses as -1234.50.
            var style = NumberStyles.AllowLeadingSign | NumberStyles.AllowParentheses | 
                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol;
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Quote characters are removed so that values copied with surrounding quotes still
            // parse.
            value = value.Replace("\"", string.Empty).Trim();
            if (!decimal.TryParse(value, style, culture, out decimal result))
            {
                throw new ArgumentException($"The value of '{value}' is not a valid currency amount");
            }
            return result;
        }

        /// <summary>
        /// A double quote toggles inString and is itself dropped, so commas inside quotes stay in
        /// the value: "\"1,000\",5" gives ["1,000","5"].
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
                            inString = !inString;
                            break;
                        case ',':
                            if (!inString)
                            {
                                // Empty fields are skipped rather than added, so "a,,b" gives
                                // ["a","b"] and the columns after the gap shift left.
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
