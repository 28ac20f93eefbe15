/*
 * Dialog window code-behind whose Loaded handler sizes the window to its content and then places
 * it manually. It centres the window either on the working area of the monitor the window is on,
 * or over its owner. Any exception raised while positioning is swallowed, leaving the window where
 * WPF first put it.
 */
using System.CodeDom.Compiler;
using System.Runtime.InteropServices.ComTypes;

namespace SolneTra.Common.UI.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for CustomDialogView.xaml
    /// </summary>
    public partial class CustomDialogView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDialogView"/> class.
        /// </summary>
        public CustomDialogView()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sizing to content first makes Width and Height below reflect the measured
                // content.
                this.SizeToContent = SizeToContent.WidthAndHeight;

                if (this.WindowStartupLocation == WindowStartupLocation.CenterScreen)
                {
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                    // The monitor is found from this window's handle, so on multi-monitor setups
                    // centring uses the monitor showing the window rather than the primary one.
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hwnd);

                    var src = PresentationSource.FromVisual(this);
                    // M11 converts device pixels to WPF units, about 0.667 at 150% scaling,
                    // falling back to 1.0 without a presentation source; the horizontal factor is
                    // applied to both axes.
                    double dpiScaleX = src != null && src.CompositionTarget != null
                        ? src.CompositionTarget.TransformFromDevice.M11
                        : 1.0;

                    System.Drawing.Rectangle r = screen.WorkingArea;
                    int width = (int)System.Math.Floor(r.Width * dpiScaleX);
                    int height = (int)System.Math.Floor(r.Height * dpiScaleX);

                    // Example at factor 1: a working area 1920 wide starting at 0 and a window 400
                    // wide give Left = (1920 - 400) / 2 = 760.
                    this.Left = (width - this.Width * dpiScaleX) / 2 + r.Left * dpiScaleX;
                    this.Top = (height - this.Height * dpiScaleX) / 2 + r.Top * dpiScaleX;

                }
                else if (this.WindowStartupLocation == WindowStartupLocation.CenterOwner && this.Owner != null)
                {
                    double horizontalMargin = (this.Owner.Width - this.Width) / 2;
                    double verticalMargin = (this.Owner.Height - this.Height) / 2;

                    // Clamping keeps a dialog larger than its owner aligned with the owner's left
                    // or top edge instead of moving outside it.
                    if (horizontalMargin < 0)
                    {
                        horizontalMargin = 0;
                    }

                    if (verticalMargin < 0)
                    {
                        verticalMargin = 0;
                    }

                    // For a maximized owner the owner's Left and Top are not added, so the margins
                    // are used as coordinates from the screen origin.
                    if (this.Owner.WindowState == WindowState.Maximized)
                    {
                        this.Left = horizontalMargin;
                        this.Top = verticalMargin;
                    }
                    else
                    {
                        this.Left = this.Owner.Left + horizontalMargin;
                        this.Top = this.Owner.Top + verticalMargin;
                    }
                }
            }
            catch
            {
            }
        }

    }
}
