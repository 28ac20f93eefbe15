/*
 * Changes a password for either the signed-in user or a client, chosen by which constructor is
 * used. The user form always asks for the old password. The client form asks for it only when the
 * client already has one, and otherwise acts as "Set password". Ok validates, then writes the new
 * password through the users or the clients repository. For a client it keeps the returned bytes
 * in UpdatedPassword, then closes the parent with a true result. The strong password policy
 * applies only to the user form.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using System;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    internal class UpdatePasswordViewModel : Screen
    {
        private readonly IDataRepository dataRepository;

        private readonly IMessagingService messagingService;

        /// <summary>
        /// True for the signed-in user form and false for a client; it selects the repository and
        /// the checks used.
        /// </summary>
        private readonly bool isUser;

        /// <summary>
        /// Used only when isUser is false; it stays 0 for the user form.
        /// </summary>
        private readonly int clientId;

        public UpdatePasswordViewModel(IDataRepository dataRepository, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.HasPassword = true;
            this.isUser = true;
        }

        public UpdatePasswordViewModel(IDataRepository dataRepository, IMessagingService messagingService, int clientId, bool hasPassword)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.clientId = clientId;
            this.HasPassword = hasPassword;
            this.isUser = false;
        }

        public string Title
        {
            get
            {
                if (HasPassword)
                    return "Change password";
                return "Set password";
            }
        }

        public bool HasPassword { get; set; }

        /// <summary>
        /// Set only in the client path, from the value UpdateClientPasswordAsync returns; it stays
        /// null after a user change.
        /// </summary>
        public byte[] UpdatedPassword { get; private set; }

        public bool EnforceStrongPasswordPolicy
        {
            // Always false for a client, so IsPasswordValid runs without the strong policy there.
            get { return this.dataRepository.Settings.EnforceStrongPasswordPolicy && isUser; }
        }

        public async Task Ok(IPasswordManager passwordManager)
        {
            try
            {
                if (await ValidateAsync(passwordManager))
                {
                    if (isUser)
                        await this.dataRepository.Users.UpdateUserPasswordAsync(passwordManager.NewPassword);
                    else
                        this.UpdatedPassword = await this.dataRepository.Clients.UpdateClientPasswordAsync(clientId, passwordManager.NewPassword);

                    // After the message, the parent dialog is closed with a true result so the
                    // caller can read UpdatedPassword.
                    this.messagingService.ShowMessage("Password updated", DialogType.Message);

                    (this.Parent as Screen)?.TryClose(true);
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public async Task<bool> ValidateAsync(IPasswordManager passwordManager)
        {
            if (isUser)
            {
                // The entered old password is hashed with the logged-in user's id and compared
                // against that user's stored password bytes.
                if (!SolneTraFunctions.CompareByteArrays(SolneTraFunctions.PasswordHash(passwordManager.OldPassword, dataRepository.Users.LoggedInUser.Id), dataRepository.Users.LoggedInUser.Password))
                {
                    this.messagingService.ShowMessage("The old password does not match the existing logged in user password.", DialogType.Error);
                    return false;
                }
            }
            else
            {
                // A client with no password skips the old-password check; that is how a first
                // password gets set.
                if (HasPassword)
                {
                    var client = await dataRepository.Clients.GetClientAsync(clientId);

                    if (!SolneTraFunctions.CompareByteArrays(SolneTraFunctions.PasswordHash(passwordManager.OldPassword, clientId), client.Password))
                    {
                        this.messagingService.ShowMessage("The old password does not match the existing client password.", DialogType.Error);
                        return false;
                    }
                }
            }

            // Both entries are hashed with the logged-in user's id, in the client path too. Equal
            // entries give equal hashes either way.
            if (!SolneTraFunctions.CompareByteArrays(SolneTraFunctions.PasswordHash(passwordManager.NewPassword, dataRepository.Users.LoggedInUser.Id), SolneTraFunctions.PasswordHash(passwordManager.ConfirmNewPassword, dataRepository.Users.LoggedInUser.Id)))
            {
                this.messagingService.ShowMessage("The new password and confirm password don't match.", DialogType.Error);
                return false;
            }

            // The isUser term is tested after IsPasswordValid, so a client password passes this
            // step whatever IsPasswordValid returns.
            if (!SolneTraFunctions.IsPasswordValid(passwordManager.NewPassword, EnforceStrongPasswordPolicy) && isUser)
            {
                this.messagingService.ShowMessage("The password does not meet the password policy requirements. Check the minimum password length and password complexity.", DialogType.Error);
                return false;
            }

            return true;
        }
    }
}
