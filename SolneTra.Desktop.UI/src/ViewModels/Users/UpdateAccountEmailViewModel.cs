/*
 * Dialog content that changes a user's email address and starts re-verification. It makes a new
 * seven-character key and stores its hash on the user. It saves the user, saves the same hash
 * again through UpdateVerificationKeyAsync, and mails the plain key to the new address. On success
 * it closes the hosting parent screen; on any failure the error is shown and the dialog stays
 * open.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    internal class UpdateAccountEmailViewModel : Screen
    {
        private string email;

        private readonly UserEntity user;

        private readonly IMessagingService messagingService;

        private readonly IDataRepository dataRepository;

        private readonly IMailManager mailManager;

        public UpdateAccountEmailViewModel(UserEntity user, IMessagingService messagingService, IDataRepository dataRepository, IMailManager mailManager)
        {
            this.user = user;
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.mailManager = mailManager;
            // Sets the screen's display name, used as the dialog's heading text.
            DisplayName = "Update email address";
        }

        public string Email
        {
            get { return email; }
            set
            {
                if (email != value)
                {
                    email = value;
                    NotifyOfPropertyChange(() => CanUpdateAsync);
                }
            }
        }

        public bool CanUpdateAsync
        {
            get { return !string.IsNullOrEmpty(email); }
        }

        public async Task UpdateAsync()
        {
            try
            {
                string verificationKey = SolneTraFunctions.GetUniqueKey(7);
                // The entity is changed before saving, so if a save fails the in-memory user still
                // holds the new email and code.
                this.user.Email = email;
                this.user.VerificationCode = SolneTraFunctions.HashString(verificationKey);

                await this.dataRepository.Users.UpdateUserAsync(this.user);
                await this.dataRepository.Users.UpdateVerificationKeyAsync(user.Id, SolneTraFunctions.HashString(verificationKey));
                // The mail goes to the new address, since user.Email was just replaced.
                await this.mailManager.MailActivationCodeAsync(user.Email, user.DisplayName, verificationKey);

                this.messagingService.ShowMessage("A verification email was sent to the updated email address", DialogType.Message);
                Close();
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public void Close()
        {
            // Closing goes through the Parent screen that hosts this content; with no parent,
            // nothing happens.
            if (this.Parent != null)
                ((Screen)this.Parent).TryClose();
        }
    }
}
