/*
 * Hosts a CefSharp browser for a payment page and turns its navigations into view-model calls. The
 * first finished load swaps the waiting message for the browser. Each address change is checked
 * for marker text. A completion URL's query values go to OrderCompleteAsync, while the error
 * markers send a fixed message to OrderError. The DataContext must be a PayPalViewModel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SolneTra.Desktop.UI.ViewModels.Settings;
using CefSharp;
using System.Web;
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for PayPalView
    /// </summary>
    public partial class PayPalView : UserControl
    {
        /// <summary>
        /// Set after the first finished load so the visibility swap runs once, not on every later
        /// navigation.
        /// </summary>
        private bool isLoaded;

        #region Constructors
        public PayPalView()
        {
            this.InitializeComponent();

            this.wb.AddressChanged += Wb_AddressChanged;
            this.wb.LoadingStateChanged += Wb_LoadingStateChanged;
        }
        #endregion

        #region Methods

        private void Wb_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading && !isLoaded)
            {
                // Runs the change on the control's UI thread, because CefSharp raises this event
                // from its own thread.
                Dispatcher.Invoke(() => {
                    this.wb.Visibility = Visibility.Visible;
                    this.msg.Visibility = Visibility.Hidden;
                });
                isLoaded = true;
            }
        }

        private async void Wb_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var url = e.NewValue.ToString();
                // Excludes the staging marker, which also contains the completion marker as a
                // substring.
                if (url.Contains("MTDOrderComplete") && !url.Contains("MTDOrderCompleteStage"))
                {
                    string visibleId = null;
                    int invoiceId = -1;
                    //get the params
                    var parts = url.Split('?');
                    // Example: …MTDOrderComplete?visibleId=A1&invoiceId=42 yields "A1" and 42.
                    // Without exactly one '?' or exactly two parameters, null and -1 are passed
                    // on.
                    if (parts.Count() == 2)
                    {
                        var parms = HttpUtility.ParseQueryString(parts[1]);
                        if (parms.Count == 2) // visibleId and invoiceId always passed back from BE
                        {
                            visibleId = parms["visibleId"];
                            // A non-numeric invoiceId makes TryParse set 0, which replaces the -1
                            // default.
                            int.TryParse(parms["invoiceId"], out invoiceId);
                        }
                    }
                    await ((PayPalViewModel)DataContext).OrderCompleteAsync(visibleId, invoiceId); //all good the payment has been successful
                }
                else if (url.Contains("MTDOrderError"))
                {
                    ((PayPalViewModel)DataContext).OrderError("We encountered an error while processing your payment. Please try again and if the problem continues, contact customer support.");
                }
                else if (url.Contains("SoftwareOutOfDate"))
                {
                    ((PayPalViewModel)DataContext).OrderError("Your version of MTD SolneTra is out of date, please download and install the latest version and try the licence purchase again.");
                }
            }
            catch { }
        }

        /// <summary>
        /// Marking the right click as handled stops it from reaching later handlers.
        /// </summary>
        private void Browser_PreviewMouseRightButton(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion


    }
}
