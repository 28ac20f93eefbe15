using SolneTra.Common.UI.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Submissions.Views
{
    /// <summary>
    /// Interaction logic for ClientHomeScreenView.xaml
    /// </summary>
    public partial class ClientHomeScreenView : UserControl
    {
        #region Public Constructors

        public ClientHomeScreenView()
        {
            // This call is required by the designer.
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Async void is needed for an event handler; an exception thrown after the await is not
        /// returned to any caller.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // show tutorial settings
            await Caliburn.Micro.IoC.Get<ITutorialService>().DisplayTutorialTipsForSectionAsync(TutorialSections.Submissions, 0);
        }

        #endregion Private Methods
    }
}
