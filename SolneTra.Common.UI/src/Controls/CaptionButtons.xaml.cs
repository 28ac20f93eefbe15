/*
 * Code-behind for window caption buttons: it closes, maximizes or restores, and minimizes the
 * hosting window, and publishes WindowControlClickEvent messages for account, settings and help
 * through the Caliburn.Micro event aggregator. The window is looked up once in the Loaded handler,
 * so the window-state handlers depend on the control having loaded. The control creates its own
 * view model and sets it as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;

#region << Using>>

#endregion

namespace SolneTra.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for CaptionButtons.xaml
    /// </summary>
    public partial class CaptionButtons
    {
        /// <summary>
        /// Stays null until Loaded fires; it is set only once.
        /// </summary>
        Window _parent;

        public CaptionButtons()
        {
            InitializeComponent();
            Loaded += CaptionButtonsLoaded;

            // Overrides any inherited DataContext, so bindings inside this control read
            // CaptionButtonsViewModel.
            DataContext = new CaptionButtonsViewModel();
        }

        void CaptionButtonsLoaded(object sender, RoutedEventArgs e)
        {
            _parent = GetTopParent();
        }

        void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            _parent.Close();
        }

        void RestoreButtonClick(object sender, RoutedEventArgs e)
        {
            // Maximized goes to Normal; Normal or Minimized goes to Maximized.
            _parent.WindowState = _parent.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            _parent.WindowState = WindowState.Minimized;
        }

        Window GetTopParent()
        {
            return Window.GetWindow(this);
        }

        private void AccountButtonClick(object sender, RoutedEventArgs e)
        {
            // The message is published on the UI thread; this control only sends the message and
            // does not open anything itself.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new WindowControlClickEvent(WindowControlEvent.AccountDetails));
        }

        private void SettingsButtonClick(object sender, RoutedEventArgs e)
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new WindowControlClickEvent(WindowControlEvent.Settings));
        }

        private void HelpButtonClick(object sender, RoutedEventArgs e)
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new WindowControlClickEvent(WindowControlEvent.Help));
        }
    }
}
