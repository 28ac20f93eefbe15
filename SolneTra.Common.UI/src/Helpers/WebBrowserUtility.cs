/*
 * Lets XAML bind a WebBrowser's address through the attached string property BindableSource,
 * because WebBrowser.Source is not bindable; the change callback copies each new value into
 * Source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Common.UI.Helpers
{
    public  static class  WebBrowserUtility
    {
        // BindableSource Attached Dependency Property
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility),
                new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var browser = o as WebBrowser;
            // Any other element type ignores the property.
            if (browser != null)
            {
                var uri = e.NewValue as string;
                // Null or empty clears the page; any other value must be an absolute URI, because
                // new Uri(string) throws on "page.html" but accepts "about:blank".
                browser.Source = !string.IsNullOrEmpty(uri) ? new Uri(uri) : null;
            }
        }
    }
}
