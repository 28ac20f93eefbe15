/*
 * Code-behind that runs the view model's password change when the set-password button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Clients;

namespace SolneTra.Desktop.UI.Views.Clients
{
    /// <summary>
    /// Interaction logic for IndividualClientView.xaml
    /// </summary>
    public partial class IndividualClientView : UserControl
    {
        public IndividualClientView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext directly, so it must be an IndividualClientViewModel; because the
        /// handler is async void, it returns to WPF before the change finishes.
        /// </summary>
        private async void SetPasswordClick(object sender, RoutedEventArgs e) => await ((IndividualClientViewModel)DataContext).ChangePasswordAsync();
    }
}
