/*
 * A progress bar with an extra Message string, defaulting to "Loading...", that overrides its
 * default style key so WPF looks up a style keyed to ProgressBarEx rather than ProgressBar.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Common.UI.Controls
{
    public class ProgressBarEx : ProgressBar
    {
        #region Constructors
        static ProgressBarEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ProgressBarEx), new FrameworkPropertyMetadata(typeof(ProgressBarEx)));
        }
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string),
            typeof(ProgressBarEx), new FrameworkPropertyMetadata("Loading..."));
        #endregion

        #region Public Properties
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        #endregion
    }
}
