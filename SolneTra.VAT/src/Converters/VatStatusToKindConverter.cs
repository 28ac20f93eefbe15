/*
 * Maps a VAT status code to a display word for one-way binding. "O" gives "Open", "F" gives
 * "Fulfilled", and null or any other code gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolneTra.VAT.Converters
{
    public class VatStatusToKindConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value != null)
            {
                // Matching is exact and case-sensitive on the ToString text.
                switch (value.ToString())
                {
                    case "O": return "Open";
                    case "F": return "Fulfilled";
                    default: return "";
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
