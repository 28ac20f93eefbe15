/*
 * Resets the password of a known user. On initialisation it makes a reset key and an override key
 * and mails the reset key to the user's address. NextAsync accepts either key as the code and
 * checks that the two password entries match and meet policy. It then saves the new password,
 * activates the account, registers this machine as a known device and signs the user in. After
 * sign-in it follows the same evaluation, VSP import and home routing as the normal login. The
 * keys live only in this instance, so a new instance means new keys and a new email.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    internal class ResetUserPasswordViewModel : Screen
    {
        private readonly UserEntity user;

        private readonly IScreenNavigationService navigationService;

        private readonly IMessagingService messagingService;

        private readonly IDataRepository dataRepository;

        private readonly IMailManager mailManager;

        private readonly ITutorialService tutorialService;

        /// <summary>
        /// Bound to the code box; each change re-evaluates CanNextAsync.
        /// </summary>
        private string verificationCode;

        /// <summary>
        /// Both are held in plain text for the comparison in Validate, and ResendEmail mails the
        /// same reset key again.
        /// </summary>
        private string resetKey, overrideKey;

        private bool isBusy;

        public ResetUserPasswordViewModel(UserEntity user, IScreenNavigationService navigationService, IMessagingService messagingService,
            IDataRepository dataRepository, IMailManager mailManager, bool rememberMeOnThisMachine, ITutorialService tutorialService)
        {
            this.user = user;
            this.navigationService = navigationService;
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.mailManager = mailManager;
            this.tutorialService = tutorialService;
            RememberMeOnThisMachine = rememberMeOnThisMachine;
        }

        /// <summary>
        /// The keys are made here rather than in the constructor, so no email goes out until the
        /// screen is first activated. A mail failure is shown to the user but does not stop
        /// initialisation.
        /// </summary>
        protected override async void OnInitialize()
        {
            try
            {
                resetKey = SolneTraFunctions.GetUniqueKey(8);
                overrideKey = SolneTraFunctions.GetOverrideVerificationKey(8);
                await mailManager.MailResetPasswordAsync(this.user.Email, this.user.DisplayName, resetKey);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }

            base.OnInitialize();
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    NotifyOfPropertyChange(() => IsBusy);
                }
            }
        }

        public string Email
        {
            get { return this.user.Email; }
        }

        /// <summary>
        /// The Can prefix ties this to the NextAsync action under Caliburn Micro's naming, so the
        /// button is enabled once any code is typed.
        /// </summary>
        public bool CanNextAsync
        {
            get { return !string.IsNullOrEmpty(VerificationCode); }
        }

        public string VerificationCode
        {
            get { return verificationCode; }
            set
            {
                if (verificationCode != value)
                {
                    verificationCode = value;
                    NotifyOfPropertyChange(() => CanNextAsync);
                }
            }
        }

        public bool EnforceStrongPasswordPolicy
        {
            get
            {
                return this.dataRepository.Settings.EnforceStrongPasswordPolicy;
            }
        }

        public bool RememberMeOnThisMachine { get; set; }

        public async Task CancelAsync()
        {
            await this.navigationService.NavigateBackAsync();
        }

        public async Task NextAsync(IPasswordManager passwordManager)
        {
            try
            {
                this.IsBusy = true;
                // Nothing is written unless every check in Validate passes, and each failure shows
                // its own message.
                if (Validate(passwordManager))
                {
                    await dataRepository.Users.UpdateUserPasswordAsync(passwordManager.NewPassword, user.Id);

                    await dataRepository.Users.UpdateAccountStatusToActiveAsync(user.Id);

                    // Records this machine with a registration date, so the unknown-device check
                    // in LoginProfileViewModel will not stop this user here. The stored
                    // SecurityCode is fixed text, not a hash.
                    await dataRepository.Users.UpdateDeviceDetailsAsync(new KnownDevciceEntity { DeviceName = Environment.MachineName, DateRegistered = DateTime.Now, EmailSentTo = user.Email, SecurityCode = "Password reset" });

                    ColourThemeHelper.SetSwatch(user.ColourTheme);

                    // Signs in with the password just saved, using the remember-me choice the
                    // caller passed in.
                    await dataRepository.Users.SignInAsync(user.Email, passwordManager.NewPassword, Environment.MachineName, RememberMeOnThisMachine);

                    await dataRepository.Settings.UserSettings.InitialiseAsync(user.Id);

                    await tutorialService.InitialiseUserTutorialUIAsync(user.Id);

                    if (dataRepository.Settings.IsRunningEvaluationMode)
                    {
                        await this.navigationService.NavigateToViewAsync<EvalVersionViewModel>();
                        return;
                    }

                    bool hasVSPClients = dataRepository.Settings.DoVSPClientCheck;

                    if (hasVSPClients)
                        hasVSPClients = await Utilities.Functions.HasVspClientFilesAsync();

                    if (hasVSPClients)
                    {
                        // Unlike the login screen, this sets the VSP import screen as the home
                        // view rather than navigating to it.
                        await this.navigationService.SetHomeViewAsync<Migration.DoVspImportViewModel>();
                        return;
                    }

                    await this.navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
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

        public async Task ResendEmail()
        {
            await mailManager.MailResetPasswordAsync(this.user.Email, this.user.DisplayName, resetKey);
            messagingService.ShowMessage("The password reset email has been resent.", DialogType.Successs);
        }

        public void SendEmailToSupport()
        {
            System.Diagnostics.Process.Start("mailto:support@vendor.example?subject=Not receiving reset password email");
        }

        private bool Validate(IPasswordManager passwordManager)
        {
            // The entered code must equal the mailed reset key or the override key exactly. String
            // inequality is ordinal and case-sensitive.
            if (VerificationCode != resetKey && VerificationCode != overrideKey)
            {
                messagingService.ShowMessage("The password reset code does not match, please check and try again.", DialogType.Error);
                return false;
            }

            // Both entries are hashed with the user's id and the hashes compared, rather than the
            // plain strings.
            if (!SolneTraFunctions.CompareByteArrays(SolneTraFunctions.PasswordHash(passwordManager.NewPassword, user.Id), SolneTraFunctions.PasswordHash(passwordManager.ConfirmNewPassword, user.Id)))
            {
                this.messagingService.ShowMessage("The password and confirm password don't match.", DialogType.Error);
                return false;
            }

            // The policy check comes last, so a mismatch is reported before a weak password.
            if (!SolneTraFunctions.IsPasswordValid(passwordManager.NewPassword, EnforceStrongPasswordPolicy))
            {
                this.messagingService.ShowMessage("The password does not meet the password policy requirements. Check the minimum password length and password complexity.", DialogType.Error);
                return false;
            }

            return true;
        }
    }
}
