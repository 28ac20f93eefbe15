/*
 * A change-password control that hands itself to the view model's Ok. Ok reads the old, new and
 * confirmation passwords as SecureStrings straight from the three PasswordBoxes.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Users;

namespace SolneTra.Desktop.UI.Views.Users
{
    public partial class UpdatePasswordView : UserControl, IPasswordManager
    {
        public UpdatePasswordView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read returns the box's SecurePassword as it stands at the moment of the call.
        /// </summary>
        public SecureString OldPassword => OldPasswordBox.SecurePassword;

        public SecureString NewPassword => NewPasswordBox.SecurePassword;

        public SecureString ConfirmNewPassword => ConfirmPasswordBox.SecurePassword;

        private async void OkClick(object sender, RoutedEventArgs e) => await ((UpdatePasswordViewModel)DataContext).Ok(this);
    }
}
