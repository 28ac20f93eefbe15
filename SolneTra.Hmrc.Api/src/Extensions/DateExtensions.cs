namespace SolneTra.Hmrc.Api.Extensions
{
    using System;

    internal static class DateExtensions
    {
        /// <summary>
        /// All request dates use this form, with zero-padded month and day.
        /// </summary>
        private const string APIDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Returns the first day of the month for the number of months supplied into the past.
        /// This is for the Vat Obligations call.
        /// </summary>
        public static string ObligationFrom(this DateTime date, int numberOfMonthsToGoBack)
        {
            // AddMonths clamps to the target month's length, and the day is then reset to 1. Going
            // back 1 month from 31 March gives 28 or 29 February, then 1 February. Zero keeps the
            // current month.
            DateTime from = date.AddMonths(numberOfMonthsToGoBack * -1);
            var fromFirstDay = new DateTime(from.Year, from.Month, 1);

            return fromFirstDay.ToString(APIDateFormat);
        }

        /// <summary>
        /// Returns the last day of the month for the number of months supplied into the future.
        /// This is for the Vat Obligations call.
        /// </summary>
        public static string ObligationTo(this DateTime date, int numberOfMonthsToAdd)
        {
            DateTime to = date.AddMonths(numberOfMonthsToAdd);
            // Going forward 1 month from 31 January gives 28 or 29 February, so the result is the
            // last day of February.
            var toLastDay = new DateTime(to.Year, to.Month, DateTime.DaysInMonth(to.Year, to.Month));

            return toLastDay.ToString(APIDateFormat);
        }

        /// <summary>
        /// Returns the current day for the Vat Liabilities call.
        /// </summary>
        public static string LiabilitiesTo(this DateTime date)
        {
            // The time of day is dropped, so only the calendar date is sent.
            return date.Date.ToString(APIDateFormat);
        }

        /// <summary>
        /// Returns the first day of the month for the number of months supplied into the past.
        /// This is for the Vat Liabilities call.
        /// </summary>
        public static string LiabilitiesFrom(this DateTime date, int numberOfMonthsToGoBack = 10)
        {
            // By default this starts on the first day of the month ten months back.
            DateTime from = date.AddMonths(numberOfMonthsToGoBack * -1);
            var fromFirstDay = new DateTime(from.Year, from.Month, 1);

            return fromFirstDay.ToString(APIDateFormat);
        }

        /// <summary>
        /// Converts the DateTime object into a C# string in the format of 'yyyy-MM-dd'.
        /// </summary>
        public static string ToHmrcDate(this DateTime date)
        {
            return date.ToString(APIDateFormat);
        }
    }
}
