/*
 * Multi-binding converter that returns true when a width reaches the breakpoint for a
 * WindowSizeTriggerEnum. The breakpoints are 800, 1024, 1600, 1920 and 2560, raised by 20 when the
 * main window is maximized. Wrong value counts and failed casts return false.
 */
using System;
using System.Globalization;
using System.Windows;

#region << Using >>

using System.Windows.Data;
using SolneTra.Common.UI.Helpers;

#endregion


namespace SolneTra.Common.UI.Converters
{
    internal class IsExpanderOpenConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {

                // Expects values[0] as a boxed double and values[1] as the enum. A boxed int or
                // DependencyProperty.UnsetValue fails the cast, the catch ignores it and false is
                // returned.
                if (values.Length == 2)
                {
                    var width = (double)values[0];
                    var triggerWidth = (WindowSizeTriggerEnum)values[1];

                    // For example, with Medium and width 1030 in a normal window, 1030 >= 1024
                    // gives true; maximized, the threshold is 1044, so the result is false.
                    if (width >= GetScreenWidthForTrigger(triggerWidth))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion


        double GetScreenWidthForTrigger(WindowSizeTriggerEnum size)
        {
            // Any value without a case, such as None, keeps double.MaxValue, so a finite width
            // never opens.
            var width = double.MaxValue;

            switch (size)
            {
                case WindowSizeTriggerEnum.Small:
                    width = 800;
                    break;
                case WindowSizeTriggerEnum.Medium:
                    width = 1024;
                    break;
                case WindowSizeTriggerEnum.Large:
                    width = 1600;
                    break;
                case WindowSizeTriggerEnum.XLarge:
                    width = 1920;
                    break;
                case WindowSizeTriggerEnum.XXLarge:
                    width = 2560;
                    break;
            }

            try
            {
                // A null Application.Current or MainWindow throws inside the try; the catch leaves
                // the threshold unchanged.
                if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                {
                    // Adding 20 to double.MaxValue still gives double.MaxValue.
                    width += 20;
                }
            }
            catch 
            {
            }

            return width;
        }
    }
}
