/*
 * Turns a SubmissionType into display text for a WPF binding: VatPeriod shows as "Vat Period" and
 * every other value as "N/A". Only the forward direction works, so the binding must be one way.
 */
using System;
using System.Windows.Data;
using SolneTra.Domain;

namespace SolneTra.Submissions.Converters
{
    public class SubmissionTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed SubmissionType, so a null value throws here.
            var submissionType = (SubmissionType) value;
            if (submissionType == SubmissionType.VatPeriod)
            {
                return "Vat Period";
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
