using System.Windows;
using System.Windows.Media;

namespace SolneTra.Common.UI.Views
{
    /// <summary>
    /// Interaction logic for MessageDialogView.xaml
    /// </summary>
    public partial class MessageDialogView
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDialogView"/> class.
        /// </summary>
        public MessageDialogView()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //This method places the window on the screen which contains most of
                //this Window. This is important for mutli-monitor scenarios to prevent
                //the Window appearing on the wrong monitor.
                this.SizeToContent = SizeToContent.WidthAndHeight;

                // Always centres on the monitor holding the window, ignoring
                // WindowStartupLocation.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hwnd);

                var src = PresentationSource.FromVisual(this);
                double dpiScaleX = src != null && src.CompositionTarget != null
                    ? src.CompositionTarget.TransformFromDevice.M11
                    : 1.0;

                // Working area excludes the taskbar; multiplying by M11 turns device pixels into
                // DIPs, e.g. 1080 px at 125% gives 864.
                System.Drawing.Rectangle r = screen.WorkingArea;
                int width = (int)System.Math.Floor(r.Width * dpiScaleX);
                int height = (int)System.Math.Floor(r.Height * dpiScaleX);

                this.Left = (width - this.Width * dpiScaleX) / 2 + r.Left * dpiScaleX;
                this.Top = (height - this.Height * dpiScaleX) / 2 + r.Top * dpiScaleX;
            }
            catch
            {
            }
        }

    }
}
