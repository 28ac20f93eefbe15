/*
 * Code-behind for the authorisation window: it forwards browser navigation events to its
 * AuthorisationViewModel and, on load, pulls a window placed partly off-screen back into view and
 * maximises it.
 */
using System.Windows;
using System.Windows.Navigation;
using SolneTra.Hmrc.Api.ViewModels;

namespace SolneTra.Hmrc.Api.Views
{
    public partial class AuthorisationView : Window
	{
        public AuthorisationView()
        {
            InitializeComponent();
        }

        /// <summary>The browser's navigation events go to the view model, which watches for the redirect.</summary>
        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e) => (DataContext as AuthorisationViewModel)?.WebBrowserNavigating(e);

        /// <summary>
        /// The null-conditional call ignores the event when the DataContext is not an
        /// AuthorisationViewModel.
        /// </summary>
        private void WebBrowser_Navigated(object sender, NavigationEventArgs e) => (DataContext as AuthorisationViewModel)?.WebBrowserNavigated(e);

	    private void Window_Loaded(object sender, RoutedEventArgs e)
	    {
		    var shouldBeMaximized = false;

			// A negative top, such as -20, becomes 5 and 60 is taken off the height. A negative
			// left becomes 10 and 50 is taken off the width, and either case maximises the window.
			if (this.Top < 0)
			{
				this.Top = 5; 
				this.Height -= 60;
				shouldBeMaximized = true;
			}

		    if (this.Left < 0)
		    {
			    this.Left = 10; 
			    this.Width -= 50;
				shouldBeMaximized = true;
			}

		    if (shouldBeMaximized)
		       this.WindowState = WindowState.Maximized;
	    }
    }
}
