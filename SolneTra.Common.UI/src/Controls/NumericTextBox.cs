/*
 * A text box for entering a decimal amount that exposes the parsed number as a two-way Value
 * property. Keystrokes are filtered as they are typed: digits and control characters are always
 * allowed, one "." is allowed when AllowDecimals is set, and "-" is allowed at the start when
 * AllowNegative is set. The space key is always blocked. When the box loses focus, the text is
 * parsed with the invariant culture and pushed into Value, which by default also updates its
 * binding source on LostFocus. DisplayIfZero and BoxSymbol carry no logic in this class.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SolneTra.Common.UI.Controls
{
    public class NumericTextBox : TextBox
    {
        #region Dependency Properties

        /// <summary>
        /// Updates its binding source on LostFocus rather than on every change, so the bound model
        /// sees the number only after editing ends.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(Decimal.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                });

        public static readonly DependencyProperty DisplayIfZeroProperty =
            DependencyProperty.Register("DisplayIfZero", typeof(bool), typeof(NumericTextBox), new FrameworkPropertyMetadata(
                false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AllowDecimalsProperty =
            DependencyProperty.Register("AllowDecimals", typeof(bool), typeof(NumericTextBox), new FrameworkPropertyMetadata(
                true, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty BoxSymbolProperty =
            DependencyProperty.Register("BoxSymbol", typeof(string), typeof(NumericTextBox), new FrameworkPropertyMetadata(
                "£", FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AllowNegativeProperty =
            DependencyProperty.Register("AllowNegative", typeof(bool), typeof(NumericTextBox), new FrameworkPropertyMetadata(
                false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion

        #region Constructors
        static NumericTextBox()
        {
            // Points the default style key at this type, so WPF looks up a theme style keyed to
            // NumericTextBox instead of the TextBox one.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(NumericTextBox), new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }

        public NumericTextBox()
        {
            PreviewTextInput += PreviewTextInputFunc;
            PreviewKeyDown += PreviewKeyDownFunc;
            LostFocus += LostFocusFunc;
        }
        #endregion

        #region Event Handlers

        private void LostFocusFunc(object sender, RoutedEventArgs e)
        {
            // Text that fails to parse yields 0, because TryParse sets its out value to zero on
            // failure. Example: "1,234.5" gives 1234.5 through AllowThousands, and "(12)" gives
            // -12 through AllowParentheses.
            SetValue(ValueProperty, GetValue(Text));
        }

        private decimal GetValue(string value)
        {
            // Uses the invariant culture, so "." is the decimal separator on every machine, matching
            // the keystroke filter that only lets "." through.
            decimal.TryParse(String.IsNullOrEmpty(value) ? "0" : value, NumberStyles.AllowLeadingSign |
                NumberStyles.AllowParentheses | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture, out var result);
            return result;
        }
        #endregion

        #region Public Properties     
        // Sets a specified decimal Value. 
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// To display a zero or empty form .
        public bool DisplayIfZero
        {
            get { return (bool)GetValue(DisplayIfZeroProperty); }
            set { SetValue(DisplayIfZeroProperty, value); }
        }

        public bool AllowDecimals
        {
            get { return (bool)GetValue(AllowDecimalsProperty); }
            set { SetValue(AllowDecimalsProperty, value); }
        }

        /// To get or set the symbol shown with the box. 
        public string BoxSymbol
        {
            get { return (string)GetValue(BoxSymbolProperty); }
            set { SetValue(BoxSymbolProperty, value); }
        }

        /// Whether negative numbers are allowed. 
        public bool AllowNegative
        {
            get { return (bool)GetValue(AllowNegativeProperty); }
            set { SetValue(AllowNegativeProperty, value); }
        }
        #endregion

        #region Methods     
        /// Restricts text to numbers, with optional negatives and decimals. 
        private static void PreviewTextInputFunc(object sender, TextCompositionEventArgs e)
        {
            var numericTextBox = sender as NumericTextBox;
            if (numericTextBox == null) return;

            if (!(e.OriginalSource is TextBox textBox)) return;
            // Only the typed characters are checked, not the resulting text. The single-"." rule
            // and the leading-"-" rule are therefore judged from the text as it was before this
            // keystroke.
            var isInputOk = e.Text.All(c => Char.IsNumber(c) || Char.IsControl(c));

            // Decimals
            if (!isInputOk && numericTextBox.AllowDecimals && e.Text.Equals(".") && !textBox.Text.Contains("."))
                isInputOk = true;

            // Negative Numbers
            if (!isInputOk && numericTextBox.AllowNegative && e.Text.Equals("-") && textBox.CaretIndex == 0)
                isInputOk = true;

            e.Handled = !isInputOk;
        }

        private static void PreviewKeyDownFunc(object sender, KeyEventArgs e)
        {
            // Blocks the space key whatever AllowDecimals or AllowNegative are set to.
            if (e.Key == Key.Space) e.Handled = true;
        }
        #endregion
    }
}
