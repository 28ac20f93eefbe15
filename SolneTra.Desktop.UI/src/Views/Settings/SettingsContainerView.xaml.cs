/*
 * Code-behind for a settings container whose tab list passes selection changes to
 * SettingsContainerViewModel, which must be the DataContext.
 */
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Settings;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsContainer
    /// </summary>
    public partial class SettingsContainerView : UserControl
    {
        #region Constructors
        public SettingsContainerView()
        {
            InitializeComponent();
        }
        #endregion

        private async void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = (SettingsContainerViewModel)DataContext;
            var index = ((ListBox)sender).SelectedIndex;
            // Skips -1, meaning no selection, and the index already active, so setting the
            // selection back to the current item doesn't reactivate it.
            if (index >= 0 && index != model.SelectedIndex) await model.SetActiveItemAsync(index);
        }
    }
}
