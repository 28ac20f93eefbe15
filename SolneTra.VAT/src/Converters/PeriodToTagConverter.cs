/*
 * Turns three bound values (start date, end date, active flag) into a period caption, choosing the
 * VAT summary wording when the flag is true and the transactions wording otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolneTra.VAT.Converters
{
    public class PeriodToTagConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            const string dateFormat = "dd/MM/yyyy";
            var start = string.Empty;
            var end = string.Empty;
            bool isActive=false;
            
            // Any exception is swallowed. A null array, a null or unparsable element, or a count
            // other than three leaves isActive false, so the transactions caption appears with
            // whatever dates were already formatted, possibly empty.
            try
            {
                if (values.Length == 3)
                {
                    // DateTime.Parse and the "/" in the format both follow the current thread
                    // culture, not the culture argument.
                    start = DateTime.Parse(values[0].ToString()).ToString(dateFormat);
                    end = DateTime.Parse(values[1].ToString()).ToString(dateFormat);
                    isActive = bool.Parse(values[2].ToString());
                }

            }
            catch { }
          
           

            if (isActive)
                return "VAT Summary for period " + start + " to " + end;

            return "Transactions for period " + start + " to " + end;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
