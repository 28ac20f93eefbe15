/*
 * Formats a decimal for a numeric text box with thousands separators, negatives in parentheses and
 * optional two decimals, and can show zero as blank. ConvertBack parses that display text back
 * into a decimal.
 */
using System;
using System.Globalization;

#region << Using >>

using System.Windows.Data;

#endregion


namespace SolneTra.Common.UI.Converters
{
    internal class NumericTextBoxConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// values[0] is the number, values[1] allowBlank and values[2] allowDecimals. A failed
        /// TryParse leaves 0 or false, so unparseable input shows "0.00", or blank when allowed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            decimal.TryParse(values[0].ToString(), out var value);
            bool.TryParse(values[1].ToString(), out var allowBlank);
            bool.TryParse(values[2].ToString(), out var allowDecimals);

            // The second section formats negatives: -1234.5 gives "(1,234.50)" and 1234567.891
            // gives "1,234,567.89".
            var numberFormat = "#,###,##0.00;(#,###,##0.00)";

            if (!allowDecimals)
            {
                // Without decimals the fraction is rounded away, so 1234.4 shows as "1,234".
                numberFormat = "#,###,##0;(#,###,##0)";
            }
            // Zero gives empty text only when allowBlank is true.
            if (value == decimal.Zero && allowBlank)
            {
                return string.Empty;
            }

            return value.ToString(numberFormat);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only leading commas are removed and empty text becomes 0. "(1,234.50)" parses to
            // -1234.50 because parentheses are allowed, and text that still fails throws
            // FormatException.
            var target = value.ToString().TrimStart(',');
            return new object[] { decimal.Parse(string.IsNullOrEmpty(target) ? "0" : target, NumberStyles.AllowLeadingSign | NumberStyles.AllowParentheses | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands), };
        }

        #endregion
    }
}
