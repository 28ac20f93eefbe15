/*
 * Fades the window out before it closes. The first close request is cancelled, the DialogResult
 * current at that moment is saved, and a 150 ms opacity animation to zero starts. When the
 * animation completes the window closes again and the saved result is written back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace SolneTra.Common.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour FinalisePeriodView.xaml
    /// </summary>
    public partial class FinalisePeriodView : Window
    {
        private bool? dialogResult = false;
        private bool animComplete = false;

        public FinalisePeriodView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!animComplete)
            {
                // The result is stored here because this close is cancelled; the second pass
                // restores it.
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
            // The flag must be set before Close so the next Closing pass takes the else branch
            // instead of cancelling and animating again.
            animComplete = true;
            Close();
        }
    }
}
