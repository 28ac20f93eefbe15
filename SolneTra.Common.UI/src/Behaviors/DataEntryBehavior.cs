/*
 * Attached properties for WPF text boxes. Setting DataEntryType hooks keystroke filters onto a
 * TextBox: Numeric admits only digits and control characters, NumericWithSpace also admits
 * whitespace, and None leaves input as typed. KeyboardFocus.On names an element that receives
 * keyboard focus once the element carrying the property has loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolneTra.Common.UI.Behaviors
{
    public static class DataEntryBehavior
    {
        public static readonly DependencyProperty DataEntryTypeProperty;

        static DataEntryBehavior()
        {
            // The default is None, and the callback runs only when the value changes, so the
            // handlers are attached when a non-default value is first assigned.
            DataEntryTypeProperty = DependencyProperty.RegisterAttached("DataEntryType",
                                    typeof(DataEntryEnum),
                                    typeof(DataEntryBehavior),
                                    new UIPropertyMetadata(DataEntryEnum.None, OnDataEntryTypeCallback));
        }

        public static void SetDataEntryType(UIElement element, DataEntryEnum value)
        {
            element.SetValue(DataEntryTypeProperty, value);
        }

        public static DataEntryEnum GetDataEntryType(UIElement element)
        {
            return (DataEntryEnum)element.GetValue(DataEntryTypeProperty);
        }

        private static void OnDataEntryTypeCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as TextBox).PreviewTextInput += PreviewTextInputFunc;
            (dependencyObject as TextBox).PreviewKeyDown += PreviewKeyDownFunc;
        }

        private static void PreviewTextInputFunc(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            DataEntryEnum dataEntryEnum = GetDataEntryType(textBox);
            if (textBox != null)
            {
                bool isInputOk = true;
                switch (dataEntryEnum)
                {
                    case DataEntryEnum.Numeric:
                        isInputOk = IsValidForNumericText(e.Text);
                        break;
                    case DataEntryEnum.NumericWithSpace:
                        isInputOk = IsValidForNumericText(e.Text, true);
                        break;
                }

                // Marking the event handled drops the typed text before it reaches the box. Types
                // other than the two numeric ones accept everything.
                e.Handled = !isInputOk;
            }
        }

        private static void PreviewKeyDownFunc(object sender, KeyEventArgs e)
        {
            DataEntryEnum dataEntryEnum = GetDataEntryType(sender as TextBox);
            // Only Numeric blocks the space key; NumericWithSpace and every other type let it
            // through.
            bool allowSpaces = true;
            if (dataEntryEnum == DataEntryEnum.Numeric)
            {
                allowSpaces = false;
            }
            if (e.Key == Key.Space) e.Handled = !allowSpaces;

        }

        public static bool IsValidForNumericText(string text, bool includeSpace = false)
        {
            // The whole composition string is checked, and an empty string passes because All is
            // true for no characters. Example: "12" passes, while "1 2" fails even with
            // includeSpace, because the fallback requires every character to be whitespace.
            var isInputOk = text.All(c => Char.IsNumber(c) || Char.IsControl(c));
            if (!isInputOk && includeSpace)
            {
                isInputOk = text.All(c => Char.IsWhiteSpace(c));
            }
            return isInputOk;
        }
    }

    public static class KeyboardFocus
    {
        public static readonly DependencyProperty OnProperty;

        public static void SetOn(UIElement element, FrameworkElement value)
        {
            element.SetValue(OnProperty, value);
        }

        public static FrameworkElement GetOn(UIElement element)
        {
            return (FrameworkElement)element.GetValue(OnProperty);
        }

        static KeyboardFocus()
        {
            // No default value is given, so On starts null; the callback fires when a target is
            // assigned.
            OnProperty = DependencyProperty.RegisterAttached("On",
                                    typeof(FrameworkElement),
                                    typeof(KeyboardFocus),
                                    new PropertyMetadata(OnSetCallback));
        }

        private static void OnSetCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var element = (FrameworkElement)dependencyObject;
            FrameworkElement target = GetOn(element);

            if (target == null)
            {
                return;
            }

            // Focus is deferred to Loaded because the target may not yet be in the visual tree
            // when the property is applied. The lambda keeps the target that was set at this
            // moment.
            element.Loaded += (s, e) => Keyboard.Focus(target);
        }
    }
}
