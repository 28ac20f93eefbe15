/*
 * Drives account verification for a new user. The user enters the emailed code, accepts the terms
 * and sets a password, and Next then activates the account, signs the user in and moves to the
 * following screen. ResendEmail mails a fresh key but stores only its hash, and Validate compares
 * that hash with the hash of what was typed. Cancelling removes the company details and returns to
 * account creation, and the email address can be changed only while no user is active.
 */
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Help;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Migration;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Desktop.UI.Utilities;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    class VerifyAccountViewModel : Screen
    {
        private readonly UserEntity user;
        private readonly IScreenNavigationService navigationService;
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly IMailManager mailManager;
        private readonly ITutorialService tutorialService;
        private readonly INotificationService notificationService;

        private bool agreeTerms;
        private bool isBusy;

        public VerifyAccountViewModel(UserEntity user, IScreenNavigationService navigationService, IMessagingService messagingService, IDataRepository dataRepository, IMailManager mailManager, INotificationService notificationService, bool rememberMeOnThisMachine, ITutorialService tutorialService)
        {
            this.user = user;
            this.navigationService = navigationService;
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.mailManager = mailManager;
            this.tutorialService = tutorialService;
            this.notificationService = notificationService;
            this.RememberMeOnThisMachine = rememberMeOnThisMachine;
        }

        /// <summary>
        /// Runs when the screen is initialised. Email changes are allowed only when the repository
        /// returns null or no user with Active status; until the lookup finishes,
        /// CanUpdateEmailAddress keeps its default of false.
        /// </summary>
        protected override async void OnInitialize()
        {
            var users = await this.dataRepository.Users.GetAllUsersAsync();
            if (users != null && users.Any(x => x.AccountStatus == AccountStatus.Active))
            {
                this.CanUpdateEmailAddress = false;
            }
            else
            {
                this.CanUpdateEmailAddress = true;
            }

            NotifyOfPropertyChange(() => this.CanUpdateEmailAddress);
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.isBusy != value)
                {
                    this.isBusy = value;
                    this.NotifyOfPropertyChange(() => this.IsBusy);
                }
            }
        }

        public string Email => this.user.Email;

        /// <summary>
        /// Caliburn guard for Next, so the button follows the terms checkbox; the AgreeTerms setter
        /// raises only this notification.
        /// </summary>
        public bool CanNext => this.agreeTerms;

        public bool AgreeTerms
        {
            get
            {
                return this.agreeTerms;
            }

            set
            {
                if (this.agreeTerms != value)
                {
                    this.agreeTerms = value;
                    NotifyOfPropertyChange(() => CanNext);
                }
            }
        }

        public bool EnforceStrongPasswordPolicy => this.dataRepository.Settings.EnforceStrongPasswordPolicy;

        public bool PasswordOptional => !EnforceStrongPasswordPolicy;

        public bool RememberMeOnThisMachine { get; set; }

        /// <summary>
        /// The code mailed to the user; its hash must match the one stored on the user.
        /// </summary>
        public string VerificationCode { get; set; }

        /// <summary>
        /// Writes happen only after Validate passes, in this order: password, active status, device
        /// record, sign-in with the new password, terms notification, user settings and tutorial
        /// setup. Nothing is rolled back, so a failure part-way leaves the earlier writes in place.
        /// The exception is shown, and the finally block always clears IsBusy.
        /// </summary>
        public async Task Next(IPasswordManager passwordManager)
        {
            try
            {
                this.IsBusy = true;

                if (this.Validate(passwordManager))
                {
                    await this.dataRepository.Users.UpdateUserPasswordAsync(passwordManager.NewPassword, this.user.Id);
                    await this.dataRepository.Users.UpdateAccountStatusToActiveAsync(this.user.Id);
                    // SecurityCode here holds fixed text, not the hash of a mailed code.
                    await this.dataRepository.Users.UpdateDeviceDetailsAsync(new KnownDevciceEntity { DeviceName = Environment.MachineName, DateRegistered = DateTime.Now, EmailSentTo = this.user.Email, SecurityCode = "Verify account update"});

                    ColourThemeHelper.SetSwatch(user.ColourTheme);
                    await this.dataRepository.Users.SignInAsync(user.Email, passwordManager.NewPassword, Environment.MachineName, RememberMeOnThisMachine);

                    await this.notificationService.TermsAcceptanceAsync(user.Email, await this.dataRepository.GetDatabaseIdAsync(), user.GlobalId.ToString());
                    await this.dataRepository.Settings.UserSettings.InitialiseAsync(user.Id);
                    await this.tutorialService.InitialiseUserTutorialUIAsync(user.Id);

                    // Evaluation mode takes precedence over the VSP check, which also needs client
                    // files to be present. The VSP import and normal home screens are set as the
                    // home view, while the evaluation screen is only navigated to.
                    if (this.dataRepository.Settings.IsRunningEvaluationMode)
                    {
                        await this.navigationService.NavigateToViewAsync<EvalVersionViewModel>();
                    }
                    else if (this.dataRepository.Settings.DoVSPClientCheck && await Functions.HasVspClientFilesAsync())
                    {
                        await this.navigationService.SetHomeViewAsync<DoVspImportViewModel>();
                    }
                    else
                    {
                        await this.navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
                    }
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// The plain key goes only into the email, and its hash replaces the one on the in-memory
        /// user and in the repository, so Validate accepts only the newest key. Exceptions are not
        /// caught here.
        /// </summary>
        public async Task ResendEmail()
        {
            string verificationKey = SolneTraFunctions.GetUniqueKey(8);

            this.user.VerificationCode = SolneTraFunctions.HashString(verificationKey);
            await this.dataRepository.Users.UpdateVerificationKeyAsync(this.user.Id, this.user.VerificationCode);
            await this.mailManager.MailActivationCodeAsync(this.user.Email, this.user.DisplayName, verificationKey);

            this.messagingService.ShowMessage("A new verification key email was sent.", DialogType.Message);
        }

        /// <summary>
        /// The notification service's details for this database id are deleted before the company
        /// details are removed locally; declining the prompt does nothing.
        /// </summary>
        public async Task CancelAsync()
        {
            if (this.messagingService.ShowMessage("Are you sure you wish to cancel the verification process and reset your company details?", DialogType.Question) == DialogResponse.Yes)
            {
                await this.notificationService.DeleteDetailsForDatabaseIdAsync(await this.dataRepository.GetDatabaseIdAsync());
                await this.dataRepository.Settings.RemoveCompanyDetailsAsync();

                await this.navigationService.NavigateToViewAsync<CreateAccountViewModel>();
            }
        }

        public bool CanUpdateEmailAddress { get; private set; }

        /// <summary>
        /// Email is re-notified after DisplayDialog returns, because the dialog is handed the same
        /// user object whose Email this screen reads.
        /// </summary>
        public void UpdateEmailAddress()
        {
            this.messagingService.DisplayDialog(new UpdateAccountEmailViewModel(this.user, this.messagingService, this.dataRepository, this.mailManager));
            NotifyOfPropertyChange(() => Email);
        }

        public void SendEmailToSupport()
        {
            Process.Start("mailto:support@fenrotor.co.uk?subject=Not receiving verification email");
        }

        public void ViewTerms()
        {
            var termsViewModel = new WebHelpViewModel("https://www.fenrotor.co.uk/TermsAndConditions", "MTD SolneTra - Terms & Conditions");
            this.messagingService.DisplayWindow(termsViewModel, false);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own error. The typed
        /// code must be non-empty and hash to the stored value. Both passwords must produce equal
        /// hashes computed with the user id. The new password must pass the policy chosen by
        /// EnforceStrongPasswordPolicy.
        /// </summary>
        private bool Validate(IPasswordManager passwordManager)
        {
            if (string.IsNullOrEmpty(this.VerificationCode) || SolneTraFunctions.HashString(this.VerificationCode) != this.user.VerificationCode)
            {
                this.messagingService.ShowMessage("The verification code does not match the one emailed to you, please check and try again.", DialogType.Error);
                return false;
            }

            if (!SolneTraFunctions.CompareByteArrays(SolneTraFunctions.PasswordHash(passwordManager.NewPassword, this.user.Id), SolneTraFunctions.PasswordHash(passwordManager.ConfirmNewPassword, this.user.Id)))
            {
                this.messagingService.ShowMessage("The password and confirm password don't match.", DialogType.Error);
                return false;
            }

            if (!SolneTraFunctions.IsPasswordValid(passwordManager.NewPassword, this.EnforceStrongPasswordPolicy))
            {
                this.messagingService.ShowMessage("The password does not meet the password policy requirements. Check the minimum password length and password complexity.", DialogType.Error);
                return false;
            }

            return true;
        }
    }
}
