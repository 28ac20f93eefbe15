/*
 * On load, narrows a window wider than its screen's working area so it fits with a margin.
 */
using System.Windows;
using System.Windows.Interop;

namespace SolneTra.Desktop.UI.Views.Help
{

    public partial class WebHelpView : Window
    {
        public WebHelpView()
        {
            InitializeComponent();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var screenWidth = GetScreenWidth(this);
            // For example, a working width of 1920 and a window width of 2000 give width 1820 at
            // Left 50, leaving 50 units on each side.
            if (Width > screenWidth)
            {
                Width = screenWidth - 100;
                Left = 50;
            }
        }

        int GetScreenWidth(Window window)
        {
            var helper = new WindowInteropHelper(window);
            return System.Windows.Forms.Screen.FromHandle(helper.Handle).WorkingArea.Width;
        }
    }
}
