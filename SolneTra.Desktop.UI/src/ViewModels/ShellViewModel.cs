/*
 * Acts as the main window's conductor: it picks the start screen, then reacts to events published
 * through the event aggregator. During initialisation, settings load first; then, if a single
 * command-line argument resolves to a client, it signs in anonymously and opens that client's
 * summary. Otherwise it starts a one-shot telemetry timer and sends the user to account creation,
 * login, or a profile for the last user on this machine. The handlers for view changes,
 * window-control clicks, system messages and tutorial tips update bound properties and raise
 * change notifications so the view refreshes.
 */
namespace SolneTra.Desktop.UI.ViewModels
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;

    using Caliburn.Micro;
    using Clients;
    using Common.UI;
    using Common.UI.BaseClasses;
    using Common.UI.Events;
    using Common.UI.Helpers;
    using Common.UI.Interfaces;
    using Domain.Interfaces;
    using Domain.Interfaces.Services;
    using Domain.Models;

    using Help;

    using Permissions;

    using Settings;
    using Users;

    #endregion

    /// <summary>
    /// Exported under its own concrete type so the composition container can resolve the shell;
    /// instances are built through the importing constructor below.
    /// </summary>
    [Export(typeof(ShellViewModel))]
    public class ShellViewModel
        : Conductor<Screen>
        , IHandle<ChangeViewEvent>
        , IHandle<WindowControlClickEvent>
        , IHandle<DisplayMessageEvent>
        , IHandle<ShowTutorialTipEvent>
    {
        #region Fields

        private readonly IScreenNavigationService navigationService;

        private readonly IDataRepository dataRepository;

        private readonly IMessagingService messagingService;

        private readonly PermissionContainerViewModel permissions;

        private readonly ITutorialService tutorialService;

        private readonly INotificationService notificationService;

        /// <summary>
        /// Set from each tip event; DisplayTop and DisplayBottom are both derived from it, so
        /// exactly one of them is true at a time.
        /// </summary>
        private bool isUpArrow;
        private bool tutorialIsVisible;
        /// <summary>
        /// Id of the tip most recently shown, handed back to the tutorial service when the user
        /// closes that tip.
        /// </summary>
        private int currentTipId;
        /// <summary>
        /// Created only on the startup path where no client was resolved, so it stays null when the
        /// app opens straight onto a client.
        /// </summary>
        private Timer telemetryTimer;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Marks this private constructor for MEF, so the shell is obtained from composition rather
        /// than constructed directly.
        /// </summary>
        [ImportingConstructor]
        private ShellViewModel(
            IScreenNavigationService navigationService,
            IEventAggregator eventAggregator,
            IDataRepository dataRepository,
            IMessagingService messagingService,
            SideClientViewModel sideClientViewModel,
            PermissionContainerViewModel permissions,
            ITutorialService tutorialService,
            INotificationService notificationService)
        {
            this.navigationService = navigationService;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.permissions = permissions;
            this.tutorialService = tutorialService;
            this.notificationService = notificationService;
            this.SideContent = sideClientViewModel;
            // Registers every IHandle implementation on this instance; without this call none of
            // the Handle methods below receive events.
            eventAggregator.Subscribe(this);
        }

        #endregion

        #region ShellScreenPresenter Implementation

        /// <summary>
        /// Runs on first activation. Settings must be initialised before SetRunMode and the
        /// HasCompanyDetails check, because both read from them.
        /// </summary>
        protected override async void OnInitialize()
        {
            await this.dataRepository.Settings.InitialiseAsync(false);
            this.SetRunMode();

            // A client is found only when exactly one argument was passed and it matched a stored
            // client; otherwise this is null.
            var client = await this.GetClientAsync();
            if (client != null)
            {
                // Opening a client from the command line skips the login screens by signing in
                // anonymously, and the client's Id is passed as an initialise option so the
                // summary screen loads that client.
                await this.dataRepository.Users.SignInAnonymouslyAsync();
                await this.navigationService.NavigateToViewAsync<ClientSummaryViewModel>(
                    client.DisplayName,
                    new Dictionary<InitialiseOption, object> { { InitialiseOption.ClientId, client.Id } });
            }
            else
            {
                this.SetTelemetryDataTimer();
                // Without company details the app treats itself as not yet set up and goes to
                // account creation before any login.
                if (!this.dataRepository.Settings.HasCompanyDetails)
                {
                    await this.navigationService.NavigateToViewAsync<CreateAccountViewModel>();
                }
                else
                {
                    // The machine name keys the lookup, so a returning user on the same computer
                    // lands on a profile screen with that user preset instead of the blank login
                    // form.
                    var lastUserOnMachine = await this.dataRepository.Users.GetLastUserOnThisMachineAsync(Environment.MachineName);
                    if (lastUserOnMachine == null)
                    {
                        await this.navigationService.NavigateToViewAsync<LoginViewModel>();
                    }
                    else
                    {
                        // The profile is resolved from the container and given its User before
                        // navigation, so the user is already set when the screen is shown.
                        var profile = IoC.Get<LoginProfileViewModel>();
                        profile.User = lastUserOnMachine;

                        await this.navigationService.NavigateToViewAsync(profile);
                    }
                }
            }
        }

        public bool IsHomeScreen => this.navigationService.IsHomeScreen;

        public Screen SideContent { get; private set; }
        #endregion

        #region Implementation of IHandle<ChangeViewEvent>

        public void Handle(ChangeViewEvent message)
        {
            // Passing false keeps an error banner visible across navigation while info and success
            // banners are cleared; the tutorial tip is hidden as well.
            this.DismissSystemMessage(false);
            this.TutorialIsVisible = false;
            this.ActivateItem(message.View);
            // IsHomeScreen is computed from the navigation service, so the view must be told
            // explicitly that it may have changed after activation.
            this.NotifyOfPropertyChange(() => this.IsHomeScreen);
            if (this.IsHomeScreen)
            {
                ((SideClientViewModel)this.SideContent).RefreshList();
                IoC.Get<MainClientViewModel>().PracticeStats.RefreshMonthlyPeriodStats();
            }
        }
        #endregion

        #region Implementation of IHandle<WindowControlClickEvent>

        public async void Handle(WindowControlClickEvent message)
        {
            if (message == null)
            {
                return;
            }

            switch (message.ControlEvent)
            {
                case WindowControlEvent.AccountDetails:
                    if (this.dataRepository.Users.LoggedInUser != null)
                    {
                        var dialog = new AccountDetailsViewModel(this.dataRepository, this.messagingService, this.permissions);
                        bool? result = this.messagingService.DisplayDialog(dialog);
                        // Only a false result where the user's stored ColourTheme differs from the
                        // swatch chosen in the dialog reapplies the stored theme, so a swatch
                        // picked in the dialog does not stay applied; true or null leaves the
                        // current swatch.
                        if (result != null
                            && !result.Value
                            && this.dataRepository.Users.LoggedInUser.ColourTheme != dialog.SelectedSwatch)
                        {
                            ColourThemeHelper.SetSwatch(dataRepository.Users.LoggedInUser.ColourTheme);
                        }
                    }

                    break;
                case WindowControlEvent.Settings:
                    // The Settings event toggles: if settings are already shown it navigates back
                    // instead of opening them again.
                    if (this.navigationService.IsViewCurrentlyDisplayed(typeof(Settings.SettingsContainerViewModel)))
                    {
                        await this.navigationService.NavigateBackAsync();
                    }
                    else
                    {
                        if (message.DisplaylicenceTab)
                        {
                            // The same index is applied to the active item before navigation and
                            // to SelectedIndex afterwards, then Refresh re-reads all bindings so
                            // the tab strip and the shown content agree.
                            var screen = IoC.Get<SettingsContainerViewModel>();
                            await screen.SetActiveItemAsync(3);
                            await this.navigationService.NavigateToViewAsync(screen);
                            screen.SelectedIndex = 3;
                            screen.Refresh();
                        }
                        else
                        {
                            await this.navigationService.NavigateToViewAsync<SettingsContainerViewModel>();
                        }
                    }

                    break;

                case WindowControlEvent.Help:
                    this.messagingService.DisplayDialog<HelpAndFeedbackViewModel>(false);
                    break;
            }
        }

        #endregion

        #region IHandle<DisplayMessageEvent> Members

        public void Handle(DisplayMessageEvent message)
        {
            // Each flag comes from its own comparison, so at most one is true afterwards; a
            // DialogType matching none of them clears all three.
            this.DisplayErrorSystemMessage = message.DialogType == DialogType.Error;
            this.DisplayInfoSystemMessage = message.DialogType == DialogType.Message;
            this.DisplaySuccesssSystemMessage = message.DialogType == DialogType.Successs;
            this.DisplayLicenceLink = message.DisplayLicenceLink;
            this.SystemMessage = message.Message;
            // With no caption, the enum name is used, e.g. DialogType.Error gives the caption
            // "Error".
            if (string.IsNullOrEmpty(message.Caption))
            {
                this.SystemCaption = message.DialogType.ToString();
            }
            else
            {
                this.SystemCaption = message.Caption;
            }
            // These are auto-properties that raise no notifications themselves, so every changed
            // value is announced here.
            this.NotifyOfPropertyChange(() => this.SystemMessage);
            this.NotifyOfPropertyChange(() => this.SystemCaption);
            this.NotifyOfPropertyChange(() => this.DisplayErrorSystemMessage);
            this.NotifyOfPropertyChange(() => this.DisplayInfoSystemMessage);
            this.NotifyOfPropertyChange(() => this.DisplaySuccesssSystemMessage);
            this.NotifyOfPropertyChange(() => this.DisplayLicenceLink);
        }

        public string SystemMessage { get; private set; }

        public string SystemCaption { get; private set; }

        public bool DisplayLicenceLink { get; private set; }

        public bool DisplayErrorSystemMessage { get; set; }

        public bool DisplayInfoSystemMessage { get; set; }

        public bool DisplaySuccesssSystemMessage { get; set; }

        /// <summary>
        /// Dismisses every kind of banner, errors included; NavigateToLicenceScreenAsync uses it
        /// before leaving the current screen.
        /// </summary>
        public void DismissSystemMessage()
        {
            this.DismissSystemMessage(true);
        }

        /// <summary>
        /// Info and success banners are always cleared, but an error banner only when removeErrors
        /// is true. Notifications are raised only for flags that actually change.
        /// </summary>
        public void DismissSystemMessage(bool removeErrors)
        {
            if (this.DisplayErrorSystemMessage && removeErrors)
            {
                this.DisplayErrorSystemMessage = false;
                this.NotifyOfPropertyChange(() => this.DisplayErrorSystemMessage);
            }

            if (this.DisplayInfoSystemMessage)
            {
                this.DisplayInfoSystemMessage = false;
                this.NotifyOfPropertyChange(() => this.DisplayInfoSystemMessage);
            }

            if (this.DisplaySuccesssSystemMessage)
            {
                this.DisplaySuccesssSystemMessage = false;
                this.NotifyOfPropertyChange(() => this.DisplaySuccesssSystemMessage);
            }
        }
        #endregion

        #region Implementation of IHandle<ShowTutorialTipEvent>

        public void Handle(ShowTutorialTipEvent message)
        {
            if (message != null)
            {
                this.currentTipId = message.Id;
                this.NextTipId = message.NextTipId;
                this.TutorialHorizontalAlignment = message.HorizontalAlignment;
                this.TutorialVerticalAlignment = message.VerticalAlignment;
                this.TutorialView = message.View;
                this.TutorialTitle = message.View?.DisplayName;
                // An Id of -1 updates the tip's layout and content but keeps it hidden.
                this.TutorialIsVisible = message.Id != -1;
                this.isUpArrow = message.IsUpArrow;
                // YOffset shifts only the top edge: a margin top of 10 with YOffset 15 gives a top
                // of 25, and a zero offset uses the margin unchanged.
                if (message.YOffset != 0)
                {
                    this.TutorialMargin = new Thickness(
                        message.Margin.Left,
                        message.Margin.Top + message.YOffset,
                        message.Margin.Right,
                        message.Margin.Bottom);
                }
                else
                {
                    this.TutorialMargin = message.Margin;
                }

                // HasNextTip, DisplayTop and DisplayBottom are computed from other state, so they
                // need notifying alongside the values they depend on; TutorialIsVisible notifies
                // from its own setter.
                this.NotifyOfPropertyChange(() => this.NextTipId);
                this.NotifyOfPropertyChange(() => this.HasNextTip);
                this.NotifyOfPropertyChange(() => this.TutorialMargin);
                this.NotifyOfPropertyChange(() => this.TutorialHorizontalAlignment);
                this.NotifyOfPropertyChange(() => this.TutorialVerticalAlignment);
                this.NotifyOfPropertyChange(() => this.TutorialView);
                this.NotifyOfPropertyChange(() => this.TutorialTitle);
                this.NotifyOfPropertyChange(() => this.DisplayTop);
                this.NotifyOfPropertyChange(() => this.DisplayBottom);
            }
        }

        public int? NextTipId { get; set; }

        public bool HasNextTip => this.NextTipId.HasValue;

        public Thickness TutorialMargin { get; set; }

        public HorizontalAlignment TutorialHorizontalAlignment { get; private set; }

        public VerticalAlignment TutorialVerticalAlignment { get; private set; }

        public bool DisplayTop => this.isUpArrow;

        public bool DisplayBottom => !this.isUpArrow;

        public string TutorialTitle { get; private set; }

        public Screen TutorialView { get; private set; }

        public bool TutorialIsVisible
        {
            get
            {
                return this.tutorialIsVisible;
            }

            // Raises a change notification only when the value differs, so repeated hides from
            // navigation cause no redundant updates.
            private set
            {
                if (this.tutorialIsVisible != value)
                {
                    this.tutorialIsVisible = value;
                    this.NotifyOfPropertyChange();
                }
            }
        }

        /// <summary>
        /// True in either development or evaluation mode; as a computed value it relies on
        /// SetRunMode to announce changes.
        /// </summary>
        public bool DisplayRunMode => this.dataRepository.Settings.IsRunningInDevMode || this.dataRepository.Settings.IsRunningEvaluationMode;

        public string RunModeText { get; private set; }


        public async Task DisplayNextTipAsync()
        {
            try
            {
                // The current tip is hidden before the service call, so it stays hidden even when
                // there is no next tip or the call fails.
                this.TutorialIsVisible = false;
                if (this.NextTipId.HasValue)
                {
                    await this.tutorialService.DisplayNextTutorialTipAsync(this.NextTipId.Value);
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user rather than propagated to the calling view.
                this.messagingService.DisplayException(ex);
            }
        }

        public async Task SkipTutorialAsync()
        {
            try
            {
                await this.tutorialService.SkipTutorial();
                // The tip is hidden only after the service call succeeds; on failure it stays
                // visible and the exception is displayed.
                this.TutorialIsVisible = false;
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        public async Task CloseCurrentTipAsync()
        {
            try
            {
                await this.tutorialService.CloseCurrentTip(this.currentTipId);
                // currentTipId comes from the last ShowTutorialTipEvent; if the close fails the
                // tip remains visible.
                this.TutorialIsVisible = false;
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }
        public void SetRunMode()
        {
            // Evaluation mode takes precedence when both flags are set. When neither is set,
            // RunModeText keeps its previous value and DisplayRunMode is false.
            if (this.dataRepository.Settings.IsRunningEvaluationMode)
            {
                this.RunModeText = "Running in evaluation mode (no HMRC communication)";
            }
            else if (this.dataRepository.Settings.IsRunningInDevMode)
            {
                this.RunModeText = "Running in development mode(using HMRC sandbox)";
            }

            this.NotifyOfPropertyChange(() => this.RunModeText);
            this.NotifyOfPropertyChange(() => this.DisplayRunMode);
        }

        public async Task NavigateToLicenceScreenAsync()
        {
            this.DismissSystemMessage();
            // Reuses the window-control handler with the licence flag set, so settings open on
            // that tab; if settings are already displayed, that handler navigates back instead.
            await IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new WindowControlClickEvent(WindowControlEvent.Settings, true));
        }

        private async Task<ClientEntity> GetClientAsync()
        {
            ClientEntity client = null;
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                // args[0] is the executable path, so a length of 2 means exactly one user
                // argument, which is looked up as a VAT number. Any other count returns null.
                if (args.Length == 2)
                {
                    client = await this.dataRepository.Clients.GetClientFromVatNumberAsync(args[1]);
                }
            }
            catch
            {
            }

            return client;
        }

        private void SetTelemetryDataTimer()
        {
            // The interval is 20000 ms, i.e. 20 seconds after startup; with AutoReset false it
            // fires once, and setting Enabled starts it.
            this.telemetryTimer = new Timer(20000);
            this.telemetryTimer.Elapsed += this.OnTimedEvent;
            this.telemetryTimer.AutoReset = false;
            this.telemetryTimer.Enabled = true;
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread because no synchronizing object is set. The
        /// timer is disabled before sending, so telemetry is sent once per start.
        /// </summary>
        private async void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            this.telemetryTimer.Enabled = false;
            await this.notificationService.SendTelemetryDetailsAsync();
        }
        #endregion
    }
}
