/*
 * Extends DatePicker to accept dates typed as digits only. When the built-in parse rejects the
 * text, OnDateValidationError tries a 6- or 8-digit string by inserting slashes and parsing it
 * with the current culture, and sets SelectedDate if that succeeds.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Common.UI.Controls
{
    public class DatePickerEx : DatePicker
    {
        static DatePickerEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePickerEx), new FrameworkPropertyMetadata(typeof(DatePickerEx)));
        }

        protected override void OnDateValidationError(DatePickerDateValidationErrorEventArgs e)
        {

            // e.Text holds the text the DatePicker failed to parse.
            if (TryParseNumberAsDate(e.Text, out var date))
            {
                SetValue(SelectedDateProperty, date);
            }
            // The base handler runs even after a successful fallback, so DateValidationError
            // subscribers still receive the event.
            base.OnDateValidationError(e);
        }

        public bool TryParseNumberAsDate(string date, out DateTime dateTime)
        {
            var hasParsed = false;
            // Holds DateTime.Now whenever the method returns false.
            dateTime = DateTime.Now;
            // Only text that parses as an int goes further; other lengths and non-digit text leave
            // the result false.
            if (int.TryParse(date, NumberStyles.Integer, CultureInfo.CurrentCulture, out _))
            {
                if (date.Length == 6 || date.Length == 8)
                {
                    // "311224" becomes "31/1224" and then "31/12/24", so the culture decides the
                    // order: en-GB reads 31 Dec 2024, while en-US rejects month 31.
                    date = date.Insert(2, "/");
                    date = date.Insert(5, "/");
                    if (DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out var outDate))
                    {
                        dateTime = outDate;
                        hasParsed = true;
                    }
                }
            }
            return hasParsed;
        }
    }
}
