/*
 * Turns a licence limit into display text for a WPF binding: -1 becomes "Unlimited", null becomes
 * "0", and any other value is shown as its own text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolneTra.Desktop.UI.Converter
{
    class LicenceLimitToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The value's text must parse as an int, so a non-numeric value throws a
                // FormatException here.
                if (int.Parse(value.ToString()) == -1)
                {
                    return "Unlimited";
                }

                return value.ToString();
            }

            return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
