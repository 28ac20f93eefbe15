/*
 * Wraps one date as a selectable month, giving its month and year numbers and a current-culture
 * "MMMM yyyy" label for lists.
 */
using System;

namespace SolneTra.PracticeStats.Models
{
    public class UpdatePeriodMonth
    {
        #region Constructors

        public UpdatePeriodMonth(DateTime date)
        {
            Date = date;
        }

        #endregion

        public int Month => Date.Month;

        public int Year => Date.Year;

        public DateTime Date { get; }

        public string DisplayPath => Date.ToString("MMMM yyyy");
    }
}
