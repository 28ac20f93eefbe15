/*
 * An account-verification control that passes itself to Next as the IPasswordManager. The new
 * password and its confirmation are read as SecureStrings from the two PasswordBoxes.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Users;

namespace SolneTra.Desktop.UI.Views.Users
{
    public partial class VerifyAccountView : UserControl, IPasswordManager
    {
        public VerifyAccountView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is no old password at this step, so it is null.
        /// </summary>
        public SecureString OldPassword => null;

        public SecureString NewPassword => NewPasswordBox.SecurePassword;

        public SecureString ConfirmNewPassword => ConfirmPasswordBox.SecurePassword;

        private async void NextClick(object sender, RoutedEventArgs e) => await ((VerifyAccountViewModel)DataContext).Next(this);
    }
}
