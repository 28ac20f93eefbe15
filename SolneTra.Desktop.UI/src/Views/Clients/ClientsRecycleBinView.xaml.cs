/*
 * Lets the user restore or remove the selected deleted client by passing the grid's current
 * selection to the view model's async methods.
 */
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.Views.Clients
{

    public partial class ClientsRecycleBinView : UserControl
    {
        public ClientsRecycleBinView()
        {
            InitializeComponent();
        }

        // Restore and delete act on the selected row.
        private ClientsRecycleBinViewModel Model => (ClientsRecycleBinViewModel)DataContext;

        /// <summary>
        /// With no row selected, or a selected item that is not a DeletedClientModel, the as cast
        /// passes null on.
        /// </summary>
        private async void RestoreClick(object sender, RoutedEventArgs e) => await Model.RestoreAsync(DeletedClients_Result.SelectedItem as DeletedClientModel);

        private async void DeleteClick(object sender, RoutedEventArgs e) => await Model.DeleteAsync(DeletedClients_Result.SelectedItem as DeletedClientModel);
    }
}
