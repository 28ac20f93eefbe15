/*
 * Code-behind for a dialog window that, once loaded, sizes itself to its content and sets its own
 * position. CenterScreen centres it on the working area of the monitor holding it, and CenterOwner
 * centres it over the owner window. Errors while positioning are caught and ignored, so the
 * default placement remains.
 */
using System;
using System.Windows;

namespace SolneTra.Common.UI.Views
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogView"/> class.
        /// </summary>
        public DialogView()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Content sizing must happen before the position maths, which reads the resulting
                // Width and Height.
                this.SizeToContent = SizeToContent.WidthAndHeight;

                if (this.WindowStartupLocation == WindowStartupLocation.CenterScreen)
                {
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                    // Choosing the screen from the window handle keeps the dialog on the monitor
                    // it opened on.
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hwnd);

                    var src = PresentationSource.FromVisual(this);
                    // This converts device pixels to device-independent units, e.g. 0.8 at 125%
                    // scaling, with 1.0 when no presentation source exists; both axes use this X
                    // factor.
                    double dpiScaleX = src != null && src.CompositionTarget != null
                        ? src.CompositionTarget.TransformFromDevice.M11
                        : 1.0;

                    System.Drawing.Rectangle r = screen.WorkingArea;
                    int width = (int)Math.Floor(r.Width * dpiScaleX);
                    int height = (int)Math.Floor(r.Height * dpiScaleX);

                    // Example at factor 1: a working area 1000 high at Top 0 and a window 200 high
                    // give Top = (1000 - 200) / 2 = 400.
                    this.Left = (width - this.Width * dpiScaleX) / 2 + r.Left * dpiScaleX;
                    this.Top = (height - this.Height * dpiScaleX) / 2 + r.Top * dpiScaleX;

                }
                else if (this.WindowStartupLocation == WindowStartupLocation.CenterOwner && this.Owner != null)
                {
                    double horizontalMargin = (this.Owner.Width - this.Width) / 2;
                    double verticalMargin = (this.Owner.Height - this.Height) / 2;

                    // Negative margins mean the dialog exceeds the owner, so it is aligned to the
                    // owner's edge.
                    if (horizontalMargin < 0)
                    {
                        horizontalMargin = 0;
                    }

                    if (verticalMargin < 0)
                    {
                        verticalMargin = 0;
                    }

                    // A maximized owner's Left and Top are skipped, so the margins act as
                    // positions from the screen origin.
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
