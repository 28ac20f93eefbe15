/*
 * Chooses a Material Design icon for a period's status. The finalised flag "F" gives CheckCircle;
 * otherwise Rejected gives CloseCircle, Finalised gives PencilLock, Accepted gives CheckCircle and
 * all other statuses give PencilBox. The checks follow the same order as the brush converter, so
 * icon and colour stay paired.
 */
using System;
using System.Globalization;

#region << Using >>

using System.Windows.Data;
using MaterialDesignThemes.Wpf;
using SolneTra.Domain;

#endregion


namespace SolneTra.Common.UI.Converters
{
    public class PeriodStatusToGridKindConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var submissionStatus = (PeriodStatus)values[0];
                var finalised = (string)values[1];

                // Case-sensitive exact match on "F"; it overrides whatever status values[0] holds.
                if (!string.IsNullOrEmpty(finalised) && finalised == "F")
                {
                    return PackIconKind.CheckCircle;
                }

                switch (submissionStatus)
                {
                    case PeriodStatus.Accepted:
                        return PackIconKind.CheckCircle;
                    case PeriodStatus.Rejected:
                        return PackIconKind.CloseCircle;
                    case PeriodStatus.Finalised:
                        return PackIconKind.PencilLock;
                    default:
                        return PackIconKind.PencilBox;
                }
            }
            catch
            {
                // Bad casts or a short values array yield null instead of an icon.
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
