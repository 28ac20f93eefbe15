/*
 * The second step of sign-in, for a user already picked by email. It shows that user's name and
 * picture and takes the password. LoginViewModel sets User and RememberMeOnThisMachine before it
 * navigates here, so both must be set before the view reads ProfileName or Login runs. Login signs
 * in and applies the user's colour theme. It then goes to the first screen whose condition holds:
 * locked account, unverified device, evaluation mode, pending VSP import, or else the home view.
 * IsBusy covers the whole attempt and is cleared in the finally block whatever the outcome.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    /// <summary>
    /// Exported under its own type so that LoginViewModel can receive it through its importing
    /// constructor and fill in User before navigating here.
    /// </summary>
    [Export(typeof(LoginProfileViewModel))]
    internal class LoginProfileViewModel : Screen
    {
        private readonly IScreenNavigationService navigationService;

        private readonly IDataRepository dataRepository;

        private readonly IMessagingService messagingService;

        private readonly IMailManager mailManager;

        private readonly ITutorialService tutorialService;

        private bool isBusy;

        [ImportingConstructor]
        public LoginProfileViewModel(IScreenNavigationService navigationService, IDataRepository dataRepository, IMessagingService messagingService, IMailManager mailManager, ITutorialService tutorialService)
        {
            this.navigationService = navigationService;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.mailManager = mailManager;
            this.tutorialService = tutorialService;
        }

        public UserEntity User { get; set; }

        /// <summary>
        /// Nullable because it is passed straight to SignInAsync; ForgotAccountPasswordAsync treats
        /// null as true.
        /// </summary>
        public bool? RememberMeOnThisMachine { get; set; }

        public string ProfileName
        {
            // Reads User directly, so User must be assigned before the view binds to this or to
            // ProfileImage.
            get { return this.User.DisplayName; }
        }

        public byte[] ProfileImage
        {
            get { return this.User.ProfileImage; }
        }

        /// <summary>
        /// The view passes the password manager. When it is null nothing is attempted, and the
        /// finally block only resets IsBusy.
        /// </summary>
        public async Task Login(IPasswordManager passwordManager)
        {
            try
            {
                if (passwordManager != null)
                {
                    this.IsBusy = true;
                    // Signs in with the stored email of the chosen profile and the entered
                    // password, and records the attempt against this machine's name.
                    var user = await this.dataRepository.Users.SignInAsync(User.Email, passwordManager.NewPassword, Environment.MachineName, RememberMeOnThisMachine);

                    // A null result is treated as wrong credentials. The return still runs the
                    // finally block, so IsBusy is cleared.
                    if (user == null)
                    {
                        this.messagingService.ShowMessage("Failed to sign in with the provided email address and password, please check the details and try again.", DialogType.Error);
                        return;
                    }

                    // The theme is applied before the lock check, so even the locked-account
                    // screen shows in the user's colours.
                    await ColourThemeHelper.SetSwatchAsync(user.ColourTheme);

                    if (user.AccountStatus == AccountStatus.Locked)
                    {
                        await this.navigationService.NavigateToViewAsync(new AccountLockedViewModel());
                        return;
                    }

                    // Per-user settings and tutorial state are loaded only after the lock check
                    // passes, and before device verification is considered.
                    await dataRepository.Settings.UserSettings.InitialiseAsync(user.Id);

                    await tutorialService.InitialiseUserTutorialUIAsync(user.Id);

                    var device = await dataRepository.Users.GetDeviceDetailsAsync(Environment.MachineName);
                    // A device with no registration date counts as unknown. Verification is
                    // demanded only when the setting also requires it.
                    if (!device.DateRegistered.HasValue && dataRepository.Settings.RequireSecurityPassForUnknownMachine)
                    {
                        // A new code is made and mailed only when none was sent yet or it went to
                        // a different user's address. Otherwise the earlier code still stands and
                        // the user goes straight to verification.
                        if (string.IsNullOrEmpty(device.EmailSentTo) || device.EmailSentTo != user.Email)
                        {
                            string securityCode = SolneTraFunctions.GetUniqueKey(5);

                            // Only the hash of the five-character code is stored on the device
                            // record; the plain code goes only into the email.
                            device.SecurityCode = SolneTraFunctions.HashString(securityCode);
                            device.EmailSentTo = user.Email;
                            await dataRepository.Users.UpdateDeviceDetailsAsync(device);
                            await mailManager.MailUnknowDeviceCodeAsync(user.Email, user.DisplayName, securityCode);
                        }

                        await this.navigationService.NavigateToViewAsync(new VerifyDeviceViewModel(device, navigationService, messagingService, dataRepository, mailManager));
                        return;
                    }

                    // Evaluation mode is checked after device verification, so an unknown machine
                    // is verified before the evaluation screen appears.
                    if (dataRepository.Settings.IsRunningEvaluationMode)
                    {
                        await this.navigationService.NavigateToViewAsync<EvalVersionViewModel>();
                        return;
                    }

                    // The file check runs only when the setting enables it, and both must be true
                    // to divert to the VSP import screen.
                    bool hasVSPClients = dataRepository.Settings.DoVSPClientCheck;

                    if (hasVSPClients)
                        hasVSPClients = await Functions.HasVspClientFilesAsync();

                    if (hasVSPClients)
                    {
                        await this.navigationService.NavigateToViewAsync<Migration.DoVspImportViewModel>();
                        return;
                    }

                    // Reached only when every earlier check let the user through; here the home
                    // view is set rather than navigated to.
                    await navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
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

        public async Task LoginInAsDifferentUser()
        {
            await this.navigationService.NavigateToViewAsync<LoginViewModel>();
        }

        public async Task ForgotAccountPasswordAsync()
        {
            // Falls back to remembering the machine when no choice was recorded.
            await this.navigationService.NavigateToViewAsync(new ResetUserPasswordViewModel(User, navigationService, messagingService, dataRepository, mailManager, RememberMeOnThisMachine ?? true, tutorialService));
        }
    }
}
