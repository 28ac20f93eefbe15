/*
 * Builds the lock message shown for a period from its submission status and whether it is the
 * current period. It returns an empty string when the status has no message or the inputs are
 * malformed, so nothing is displayed in those cases.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SolneTra.Common.UI.Helpers;
using SolneTra.Domain;

namespace SolneTra.Common.UI.Converters
{
    public class PeriodStatusToMessageConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var message = string.Empty;
            try
            {
                // Any other value count skips straight to the empty message.
                if (values.Length == 2)
                {
                    var submissionStatus = (PeriodStatus)values[0];
                    // Goes through ToString, so both a bool and text such as "True" work; null or
                    // other text throws and is caught, leaving the message empty.
                    var isCurrentPeriod = bool.Parse(values[1].ToString());

                    // A current period that is still None gets the same "accepted" message
                    // as a finalised one.
                    if (isCurrentPeriod && submissionStatus == PeriodStatus.None)
                    {
                        message = string.Format("This period is locked for editing as the submission has been {0}", "accepted");
                    }
                    else
                    {
                        // The current flag matters only for None; a current Rejected period still
                        // gets the "rejected" message.
                        switch (submissionStatus)
                        {
                            case PeriodStatus.Accepted:
                                message = string.Format("This period is locked for editing as the submission has been {0}", "accepted");
                                break;
                            case PeriodStatus.Rejected:
                                message = string.Format("This period is locked for editing as the submission has been {0}", "rejected");
                                break;
                            case PeriodStatus.Finalised:
                                message = string.Format("This period is locked for editing as the submission has been {0}", "finalised");
                                // Statuses without a case, including None for a non-current
                                // period, leave the message empty.
                                break;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Never null; callers get either one of the three messages or an empty string.
            return message;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
