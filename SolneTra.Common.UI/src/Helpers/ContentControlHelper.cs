/*
 * Declares three attached properties that styles or templates can bind to on any element: IsBusy
 * (default false), BusyText (default "Loading...") and ContentVerticalAlignment (default Top).
 * Each has the static Get/Set pair that WPF looks up by the registered name. None registers a
 * change callback, so the values matter only where bindings or triggers read them.
 */
using System.Windows;

namespace SolneTra.Common.UI.Helpers
{

    public static class ContentControlHelper
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.RegisterAttached(
            "IsBusy",
            typeof(bool),
            typeof(ContentControlHelper),
            new PropertyMetadata(false));

        /// <summary>
        /// Any element that never sets BusyText reads this default text.
        /// </summary>
        public static readonly DependencyProperty BusyTextProperty = DependencyProperty.RegisterAttached(
            "BusyText",
            typeof(string),
            typeof(ContentControlHelper),
            new PropertyMetadata("Loading..."));

        /// <summary>
        /// Elements that never set it read Top.
        /// </summary>
        public static readonly DependencyProperty ContentVerticalAlignmentProperty = DependencyProperty.RegisterAttached(
            "ContentVerticalAlignment",
            typeof(VerticalAlignment),
            typeof(ContentControlHelper),
            new PropertyMetadata(VerticalAlignment.Top));

        public static void SetIsBusy(DependencyObject target, bool value)
        {
            target.SetValue(IsBusyProperty, value);
        }

        public static bool GetIsBusy(DependencyObject target)
        {
            return (bool)target.GetValue(IsBusyProperty);
        }

        public static void SetBusyText(DependencyObject target, string value)
        {
            target.SetValue(BusyTextProperty, value);
        }

        public static string GetBusyText(DependencyObject target)
        {
            // The cast is valid because registering with typeof(string) makes WPF reject values of
            // other types on SetValue.
            return (string)target.GetValue(BusyTextProperty);
        }

        public static void SetContentVerticalAlignment(DependencyObject target, VerticalAlignment value)
        {
            target.SetValue(ContentVerticalAlignmentProperty, value);
        }

        public static VerticalAlignment GetContentVerticalAlignment(DependencyObject target)
        {
            // Unboxes the stored enum; the metadata default means unset elements return Top.
            return (VerticalAlignment)target.GetValue(ContentVerticalAlignmentProperty);
        }
    }
}
