/*
 * Code-behind whose button handlers pass clicks straight to UserSettingsViewModel, which must be
 * the DataContext. Adding a role is synchronous, while duplicating a role and changing a user's
 * role are awaited.
 */
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Settings;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for UserSettingsView
    /// </summary>
    public partial class UserSettingsView : UserControl
    {
        #region Constructors
        public UserSettingsView()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Methods

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((UserSettingsViewModel)DataContext).AddRole();
        }

        /// <summary>
        /// This handler is async void, as event handlers require, so an exception from
        /// DuplicateRoleAsync surfaces on the dispatcher.
        /// </summary>
        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            await ((UserSettingsViewModel)DataContext).DuplicateRoleAsync();
        }

        /// <summary>
        /// Hands the whole RoutedEventArgs to the view model rather than a selected value.
        /// </summary>
        private async void ChangeUserRoleClick(object sender, RoutedEventArgs e)
        {
            await ((UserSettingsViewModel)DataContext).ChangeUserRole(e);
        }

        #endregion
    }
}
