namespace SolneTra.Desktop.UI.Views.Settings
{
    using System.Windows;
    using System.Windows.Controls;
    using SolneTra.Desktop.UI.ViewModels.Settings;

    /// <summary>
    /// Interaction logic for LicenceSettingsView
    /// </summary>
    public partial class LicenceSettingsView : UserControl
    {
        #region Constructors
        /// <summary>
        /// Caliburn.Micro binds the x:Name buttons and grids to view model members of the same
        /// name.
        /// </summary>
        public LicenceSettingsView()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>Prints the invoice of the selected licence, active or not.</summary>
        private async void PrintInvoiceClick(object sender, RoutedEventArgs e)
        {
            var model = (LicenceSettingsViewModel)DataContext;
            await model.PrintInvoiceAsync(model.SelectedActivelicence ?? model.SelectedNonActivelicence);
        }
    }
}
