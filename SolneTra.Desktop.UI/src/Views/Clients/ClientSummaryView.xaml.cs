/*
 * Code-behind for the client summary: it forwards the audit-trail click to the view model and
 * shows the client-section tutorial tips on load.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.Clients;
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{
    /// <summary>
    /// Interaction logic for ClientSummaryView.xaml
    /// </summary>
    public partial class ClientSummaryView : UserControl
    {
        public ClientSummaryView()
        {
            InitializeComponent();
        }

        private void AuditTrailLogs_Click(object sender, RoutedEventArgs e)
        {
            // The click is ignored when the DataContext is not a ClientSummaryViewModel.
            if (this.DataContext is ClientSummaryViewModel vm)
                vm.AuditTrailLogs();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The service is taken from the Caliburn IoC container at load time, because the view
            // is built through a parameterless constructor.
            ITutorialService tutorialService = IoC.Get<ITutorialService>();
            await tutorialService.DisplayTutorialTipsForSectionAsync(TutorialSections.Client);
        }
    }
}
