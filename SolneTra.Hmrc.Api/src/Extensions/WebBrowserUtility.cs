/*
 * Lets a WebBrowser's address be set through data binding by attaching a string property whose
 * change handler copies each new value into the browser's Source.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Hmrc.Api.Extensions
{
    using System;

    public static class WebBrowserUtility
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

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
            // Attaching the property to anything other than a WebBrowser has no effect.
            var browser = o as WebBrowser;
            if (browser != null)
            {
                var uri = e.NewValue as string;
                // A null or empty string clears Source, while any other string must be an absolute
                // URI or the Uri constructor throws.
                browser.Source = !string.IsNullOrEmpty(uri) ? new Uri(uri) : null;
            }
        }
    }
}
