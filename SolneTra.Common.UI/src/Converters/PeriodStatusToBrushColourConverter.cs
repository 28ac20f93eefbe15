/*
 * Chooses the brush for a period's status. The finalised flag "F" takes precedence and gives
 * AcceptedBrush; otherwise the PeriodStatus selects a design brush, with DarkGray for statuses
 * without a case. Any cast failure returns null.
 */
using System;
using System.Globalization;

#region << Using >>

using System.Windows.Data;
using SolneTra.Domain;

#endregion


namespace SolneTra.Common.UI.Converters
{
    public class PeriodStatusToBrushColourConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] must unbox as PeriodStatus and values[1] must be a string or null;
                // anything else throws and is caught.
                var submissionStatus = (PeriodStatus)values[0];
                var finalised = (string)values[1];

                // Exact, case-sensitive match, so "f" falls through to the status switch.
                if (!string.IsNullOrEmpty(finalised) && finalised == "F")
                {
                    return SolneTraDesign.Instance["AcceptedBrush"];
                }

                switch (submissionStatus)
                {
                    case PeriodStatus.Accepted:
                        return SolneTraDesign.Instance["AcceptedBrush"];
                    case PeriodStatus.Rejected:
                        return SolneTraDesign.Instance["RejectedBrush"];
                    // Finalised maps to PendingBrush, not AcceptedBrush; only the "F" flag gives
                    // accepted colouring.
                    case PeriodStatus.Finalised:
                        return SolneTraDesign.Instance["PendingBrush"];
                    default:
                        return System.Windows.Media.Brushes.DarkGray;
                }
            }
            catch
            {
                // Returns null to the binding when the inputs cannot be cast.
                return null;
            }
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
