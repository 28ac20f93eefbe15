/*
 * The first sign-in step: the user types an email address, and Next looks up the account and
 * decides where to go. An unknown address gets an error and a locked account goes to the locked
 * screen. A pending account with a verification code goes to account verification. Every other
 * account hands the user and the remember-me choice to the injected LoginProfileViewModel for the
 * password. CreateUser opens a dialog to register a new account and then goes on to verification.
 * CanNext, CanBack and CanCreateUser follow Caliburn Micro's Can naming and enable the matching
 * actions.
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

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    /// <summary>
    /// Caliburn Micro model for LoginView.xaml
    /// </summary>
    [Export(typeof(LoginViewModel))]
    internal class LoginViewModel : Screen
    {
        private readonly IScreenNavigationService navigationService;

        private readonly IDataRepository dataRepository;

        private readonly IMessagingService messagingService;

        private readonly IPermissionService permissionService;

        private readonly IMailManager mailManager;

        private readonly ITutorialService tutorialService;

        /// <summary>
        /// Injected rather than created, so this screen fills in the same password-step instance on
        /// each Next.
        /// </summary>
        private readonly LoginProfileViewModel loginProfileViewModel;

        private readonly INotificationService notificationService;

        private bool isBusy;

        private string email;

        /// <summary>
        /// Defaults to true. It is only passed on to the profile or verification screen, never
        /// saved here.
        /// </summary>
        public bool RememberMeOnThisMachine { get; set; } = true;

        [ImportingConstructor]
        public LoginViewModel(IScreenNavigationService navigationService, IDataRepository dataRepository, IMessagingService messagingService,
            IPermissionService permissionService, IMailManager mailManager, LoginProfileViewModel loginProfileViewModel, ITutorialService tutorialService, INotificationService notificationService)
        {
            this.navigationService = navigationService;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.permissionService = permissionService;
            this.mailManager = mailManager;
            this.loginProfileViewModel = loginProfileViewModel;
            this.tutorialService = tutorialService;
            this.notificationService = notificationService;
        }

        public string Email
        {
            get { return email; }
            set
            {
                if (email != value)
                {
                    email = value;
                    // Only CanNext is notified, since it is the one value here that depends on the
                    // email.
                    NotifyOfPropertyChange(() => CanNext);
                }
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

        public bool CanCreateUser
        {
            get
            {
                // Creation is offered when self-service accounts are allowed, or when no active
                // user exists yet. For example, with the setting off and no active users the
                // result is still true. The repository task is waited on synchronously inside the
                // getter.
                return this.dataRepository.Settings.UserCanCreateOwnAccount || !this.dataRepository.Users.HasActiveUserAsync().Result;
            }
        }

        public bool CanNext
        {
            get { return !string.IsNullOrEmpty(email); }
        }

        public async Task Next()
        {
            try
            {
                this.IsBusy = true;
                var user = await this.dataRepository.Users.GetUserByEmailAsync(Email);

                if (user == null)
                {
                    this.messagingService.ShowMessage("Sorry, we don't recognise this email address. Please check and try again.", DialogType.Error);
                    return;
                }

                if (user.AccountStatus == AccountStatus.Locked)
                {
                    await this.navigationService.NavigateToViewAsync(new AccountLockedViewModel());
                    return;
                }

                // A pending account without a stored verification code falls through to the
                // password step like an active one.
                if (user.AccountStatus == AccountStatus.Pending && !string.IsNullOrEmpty(user.VerificationCode))
                {
                    await this.navigationService.NavigateToViewAsync(new VerifyAccountViewModel(user, this.navigationService, this.messagingService, this.dataRepository,
                        this.mailManager, notificationService, RememberMeOnThisMachine, tutorialService));
                    return;
                }

                // The theme is applied before navigation so the profile screen appears in the
                // user's colours.
                ColourThemeHelper.SetSwatch(user.ColourTheme);
                loginProfileViewModel.User = user;
                loginProfileViewModel.RememberMeOnThisMachine = RememberMeOnThisMachine;
                await this.navigationService.NavigateToViewAsync(loginProfileViewModel);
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

        public bool CanBack
        {
            // Back is enabled only when the previous screen was the password step, as after
            // LoginInAsDifferentUser navigated here.
            get { return this.navigationService.IsPreviousViewOfType(typeof(LoginProfileViewModel)); }
        }

        public async Task Back()
        {
            await this.navigationService.NavigateBackAsync();
        }

        public async Task CreateUser()
        {
            // The dialog model is initialised before it is shown. DisplayDialog returns a nullable
            // result, and only an explicit true continues.
            var vm = new CreateNewUserViewModel(dataRepository, messagingService, mailManager);

            await vm.InitialiseAsync();

            var result = messagingService.DisplayDialog(vm);

            if (result.HasValue && result.Value)
            {
                // Reloads the new user by the email entered in the dialog, so verification gets
                // the stored record.
                var user = await this.dataRepository.Users.GetUserByEmailAsync(vm.Email);
                await this.navigationService.NavigateToViewAsync(new VerifyAccountViewModel(user, this.navigationService, this.messagingService, this.dataRepository,
                    this.mailManager, notificationService, RememberMeOnThisMachine, tutorialService));
            }
        }
    }
}
