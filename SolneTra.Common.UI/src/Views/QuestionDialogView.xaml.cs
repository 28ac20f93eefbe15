/*
 * Question dialog that places itself relative to its owner when loaded and fades out over 150 ms
 * before closing. The fade keeps the DialogResult that was set when closing was first requested.
 * Without an owner, the load handler does nothing and placement is left to WindowStartupLocation.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace SolneTra.Common.UI.Views
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for QuestionDialogView.xaml
    /// </summary>
    public partial class QuestionDialogView
    {
        #region Vars

        private bool? dialogResult = false;
        private bool animComplete = false;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionDialogView"/> class.
        /// </summary>
        public QuestionDialogView()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)

        {
            var parentWindow = this.Owner;

            if (parentWindow != null)
            {
                // Manual startup location lets the Left and Top set below take effect.
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;

                var src = PresentationSource.FromVisual(this);
                // Device-to-WPF factor, e.g. 0.667 at 150% scaling, or 1.0 when no presentation
                // source exists.
                double scaling = src != null && src.CompositionTarget != null ? src.CompositionTarget.TransformFromDevice.M11 : 1.0;

                if (parentWindow.WindowState == WindowState.Maximized)
                {
                    var currScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    System.Drawing.Rectangle r = currScreen.WorkingArea;
                    int width = (int)Math.Floor(r.Width * scaling);

                    // Example at factor 1: a working area 1920 wide from 0 and a dialog 500 wide
                    // give Left 710; Top is a fixed 100, not offset by the screen's top.
                    this.Left = (width - this.Width * scaling) / 2 + r.Left * scaling;
                    this.Top = 100;

                    return;
                }

                // The owner's width is truncated to whole units, and there is no clamping, so a
                // dialog wider than its owner extends past its left edge.
                int parentWindowWidth = (int)Math.Floor(parentWindow.Width);

                // Example: owner at Left 200 and 1000 wide with a 400-wide dialog gives Left 500,
                // and Top sits 100 below the owner's top.
                this.Left = (parentWindowWidth - this.Width) / 2 + parentWindow.Left;
                this.Top = (parentWindow.Top + 100);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!animComplete)
            {
                // Stores the result before cancelling so it can be restored when the window really
                // closes.
                dialogResult = DialogResult;
                e.Cancel = true;
                var anim = new DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
                anim.Completed += anim_Completed;
                BeginAnimation(OpacityProperty, anim);
            }
            else
            {
                DialogResult = dialogResult;
            }
        }

        private void anim_Completed(object sender, EventArgs e)
        {
            // Set before Close so the following Closing pass restores the result instead of
            // starting another fade.
            animComplete = true;
            Close();
        }
    }
}
