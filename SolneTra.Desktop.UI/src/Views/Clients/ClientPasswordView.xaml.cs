/*
 * Supplies a single new password to its view model. The OK handler passes the view itself as the
 * password source, which gives the password box's SecureString as the new password and null for
 * the old and confirmed ones.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Desktop.UI.Interfaces;

namespace SolneTra.Desktop.UI.Views.Clients
{

    public partial class ClientPasswordView : UserControl, IPasswordManager
    {
        public ClientPasswordView()
        {
            InitializeComponent();
        }

        #region Implementation of IPasswordManager

        public SecureString OldPassword
        {
            get { return null; }
        }

        public SecureString NewPassword
        {
            // This is read when the view model asks for it, so it returns the box's contents at
            // that moment.
            get { return SecurePassword.SecurePassword; }
        }

        public SecureString ConfirmNewPassword
        {
            get { return null; }
        }

        #endregion

        /// <summary>The view is the password source of OK.</summary>
        private async void OkClick(object sender, RoutedEventArgs e) => await ((ClientPasswordViewModel)DataContext).OK(this);
    }
}
