using System.Security;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Users;

namespace SolneTra.Desktop.UI.Views.Users
{
    /// <summary>
    /// Hands itself to Login as the password source, so the password never leaves the PasswordBox as text.
    /// </summary>
    public partial class LoginProfileView : UserControl, IPasswordManager
    {
        public LoginProfileView()
        {
            InitializeComponent();
        }

        public SecureString OldPassword => null;

        public SecureString NewPassword => Password.SecurePassword;

        public SecureString ConfirmNewPassword => null;

        private async void LoginClick(object sender, RoutedEventArgs e) => await ((LoginProfileViewModel)DataContext).Login(this);
    }
}
