// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (and CefSharp's LoadingStateChangedEventArgs), with
// only what SolneTra's callers use (SolneTra.Desktop.UI Views/Settings/PayPalView): the control in XAML, its Address
// with the AddressChanged event, and the LoadingStateChanged event whose IsLoading is read.
// It holds the address set on it and loads and draws nothing, so it never raises LoadingStateChanged.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).AddressChanged?.Invoke(d, e)));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        /// <summary>Raised whenever Address changes.</summary>
        public event DependencyPropertyChangedEventHandler AddressChanged;

#pragma warning disable CS0067 // nothing loads here, so it is never raised
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
#pragma warning restore CS0067
    }
}
