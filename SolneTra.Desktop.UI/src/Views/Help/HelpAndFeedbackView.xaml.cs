/*
 * Passes each feedback click to the view model as an integer parsed from the sender's Tag.
 */
using System.Windows;
using SolneTra.Desktop.UI.ViewModels.Help;

namespace SolneTra.Desktop.UI.Views.Help
{
    public partial class HelpAndFeedbackView
    {
        public HelpAndFeedbackView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag must be a numeric string, or this throws.
        /// </summary>
        private void FeedbackClick(object sender, RoutedEventArgs e) =>
            ((HelpAndFeedbackViewModel)DataContext).ShowFeedbackMessage(int.Parse((string)((FrameworkElement)sender).Tag));
    }
}
