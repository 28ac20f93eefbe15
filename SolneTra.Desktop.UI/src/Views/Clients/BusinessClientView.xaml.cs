using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Clients;

namespace SolneTra.Desktop.UI.Views.Clients
{
    public partial class BusinessClientView : UserControl
    {
        public BusinessClientView()
        {
            // Builds the business fields and contact hosts, which are bound by x:Name.
            InitializeComponent();
        }

        /// <summary>Setting the first password is the change-password dialog with no old password.</summary>
        private async void SetPasswordClick(object sender, RoutedEventArgs e) => await ((BusinessClientViewModel)DataContext).ChangePasswordAsync();
    }
}
