/*
 * Drives the client list screen. It loads all clients into a filterable collection view of client
 * tiles. It keeps that view in step with client created, updated, deleted and password events from
 * the event aggregator. Before navigating to a client summary, it runs a password check.
 * Initialize must run before any member that reads ExistingClients.Result, since it creates the
 * load wrapper and attaches ClientFilter once the load completes. The type toggles and search text
 * feed ClientFilter, and their setters call Refresh so the view re-evaluates it, while system
 * notifications load alongside and are reloaded on request.
 */
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Desktop.UI.ViewModels.BulkImport;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.PracticeStats.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace SolneTra.Desktop.UI.ViewModels
{
    /// <summary>
    /// Exported under its concrete type so the container can build it through the importing
    /// constructor.
    /// </summary>
    [Export(typeof(MainClientViewModel))]
    internal class MainClientViewModel : Screen,
        IHandle<ClientEntityChangedEvent>,
        IHandle<ChangeClientEvent>,
        IHandle<ClientPasswordChangedEvent>,
        IHandle<RequerySystemNotifications>
    {
        #region Fields

        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IPermissionService permissionService;
        private readonly ILicenceService licenceService;
        private readonly ISystemNotificationService systemNotificationService;
        /// <summary>
        /// Entity list kept beside the tile view. GetClientData fills it, and the create and delete
        /// paths add to it or remove from it, but the filter and the tile lookups read the tiles
        /// rather than this list.
        /// </summary>
        private List<ClientEntity> allClients;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor is private, so instances come only from the container. Subscribing here
        /// means events can arrive before Initialize has created ExistingClients, which is why the
        /// entity change handler checks it for null.
        /// </summary>
        [ImportingConstructor]
        private MainClientViewModel(IDataRepository dataRepository, IEventAggregator eventAggregator, 
            IMessagingService messagingService, IPermissionService permissionService, 
            ISystemNotificationService systemNotificationService, ILicenceService licenceService, 
            IScreenNavigationService screenNavigationService, 
            PracticeStatsViewModel PracticeStatsViewModel)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.screenNavigationService = screenNavigationService;
            this.permissionService = permissionService;
            this.licenceService = licenceService;
            this.systemNotificationService = systemNotificationService;
          
            // The statistics view model is injected rather than created here, and Initialize
            // refreshes and initialises it.
            PracticeStats = PracticeStatsViewModel;
            
            eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Returns itself so callers can chain it after resolving the screen. The client and
        /// notification loads start without being awaited, and their wrappers expose progress to
        /// the view, so binding can begin before data arrives.
        /// </summary>
        public MainClientViewModel Initialize()
        {
            // ExistingClients wraps the client load task; the filter is attached once the task
            // finishes successfully, otherwise the exception is shown and the view is left
            // without a filter.
            var clientDataTask = GetClientData();
            ExistingClients = new NotifyTaskCompletion<ListCollectionView>(clientDataTask);

            // The continuation runs on the captured synchronization context, so the Filter
            // assignment and any exception dialog happen on the UI thread. Initialize must
            // therefore be called from a thread that has such a context.
            clientDataTask.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    t.Result.Filter = new Predicate<object>(ClientFilter);
                }
                else if (t.IsFaulted)
                {
                    // Only the first inner exception is shown. A cancelled task matches neither
                    // branch, so nothing is shown and no filter is attached.
                    messagingService.DisplayException(t.Exception.InnerException);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            PracticeStats.RefreshPracticeStats();

            // The setter writes this value back to user settings and raises a change only when it
            // differs from the field's starting value of zero.
            ClientDisplayType = dataRepository.Settings.UserSettings.ClientDisplayType;

            // Queues the add-in check at idle priority and waits for it, so it runs after
            // higher-priority work already queued on the dispatcher.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { CheckForExcelAddin(); }));

            PracticeStats.Initialise();

            // The RequerySystemNotifications handler replaces this wrapper with a fresh load.
            Notifications =
               new NotifyTaskCompletion<BindableCollection<NotificationEntity>>(GetNotificationData());

            return this;
        }

        /// <summary>
        /// Offers the VAT add-in dialog at most once. The check runs only while the settings flag
        /// says the dialog has not been shown, and the flag is set before the dialog opens.
        /// </summary>
        private void CheckForExcelAddin()
        {
            var getExcelInstall = false;

            // Only attempt to get excel install if settings have not been displayed.
            if (!dataRepository.Settings.DisplayedVatExcelAddinUI)
            {
                // Attempt to gather excel and add-in installation locations.
                using (var addinHelper = new ExcelAddinHelper())
                {
                    if (addinHelper.IsExcelInstalled)
                    {
                        // The explicit comparison with true means that, if this value is nullable,
                        // null counts as not the required version.
                        if (addinHelper.IsCorrectVersionInstalled == true && !addinHelper.IsVatAddinInstalled)
                        {
                            getExcelInstall = true;
                        }
                    }
                }
            }

            // Display excel install settings select if available.
            if (getExcelInstall)
            {
                // The flag is set before the dialog appears, so the dialog is not offered again
                // whatever the user chooses in it.
                dataRepository.Settings.SetVATExcelAddinAsDisplayedAsync();

                var confirm = new ExcelAddinOptionViewModel(messagingService);

                messagingService.DisplayDialog(confirm, false);
            }
        }

        #endregion

        /// <summary>
        /// Result is read by the filter setters and the tile lookups without a completion check, so
        /// those members depend on the load having finished.
        /// </summary>
        public NotifyTaskCompletion<ListCollectionView> ExistingClients { get; private set; }

        /// <summary>
        /// Adds a client to both the entity list and the tile view. Null clients are ignored.
        /// </summary>
        public async Task AddToClientListAsync(ClientEntity client, bool displayClient = true)
        {
            if (client != null)
            {
                // This tile sets DisplayName as well as ClientName, while the search in
                // ClientFilter reads ClientName.
                var newclient =
                    new ClientTileViewModel
                    {
                        Id = client.Id,
                        DisplayName = client.DisplayName,
                        ClientName = client.DisplayName,
                        Reference = client.Reference,
                        UTR = client.UTR,
                        IsProtected = client.Password != null,
                        ImageSource = Functions.GetProfileImage(client),
                        ClientType = Functions.GetClientType(client)
                    };

                allClients.Add(client);

                // AddNewItem adds the tile to the view's source list, and CommitNew ends the add
                // transaction. Refresh would throw while that transaction is still open. Refresh
                // then reruns ClientFilter, so a new client that the current toggles or search
                // text exclude stays hidden.
                ExistingClients.Result.AddNewItem(newclient);
                ExistingClients.Result.CommitNew();
                ExistingClients.Result.Refresh();

                // With displayClient false, neither navigation nor the statistics refresh happens.
                if (displayClient)
                {
                    // Navigation passes through the password check, so a protected new client
                    // prompts before its summary opens.
                    await DisplayClientSummaryAsync(newclient);

                    PracticeStats.RefreshPracticeStats();
                }
            }
        }

        /// <summary>
        /// Opens the client summary, titled with the client name, only when CheckClientIsProtected
        /// allows it. A null model or an unconfirmed password prompt does nothing.
        /// </summary>
        public async Task DisplayClientSummaryAsync(ClientTileViewModel model)
        {
            if (model != null && CheckClientIsProtected(model.Id))
                await
                    screenNavigationService.NavigateToViewAsync<ClientSummaryViewModel>(model.ClientName,
                        new Dictionary<InitialiseOption, object>
                        {
                            {InitialiseOption.ClientId, model.Id}
                        });
        }

        /// <summary>
        /// Declared async void because the aggregator does not await handlers, so exceptions after
        /// the first await go to the captured context rather than to the publisher. Created clients
        /// are appended. Updated clients have their tile fields copied. Any other action removes
        /// both the tile and the entity. A change for a client with no tile only refreshes the
        /// statistics.
        /// </summary>
        public async void Handle(ClientEntityChangedEvent message)
        {
            if (message != null && message.ClientChanged != null && ExistingClients != null)
            {
                if (message.Action == DBAction.Created)
                {
                    await AddToClientListAsync(message.ClientChanged);
                }
                else
                {
                    // Tiles are matched by Id in SourceCollection, which also holds tiles the
                    // filter currently hides.
                    var vModel =
                        ExistingClients.Result.SourceCollection.OfType<ClientTileViewModel>()
                            .FirstOrDefault(x => x.Id == message.ClientChanged.Id);

                    if (vModel != null)
                    {
                        if (message.Action == DBAction.Updated)
                        {
                            vModel.DisplayName = message.ClientChanged.DisplayName;
                            vModel.ClientName = message.ClientChanged.DisplayName;
                            vModel.UTR = message.ClientChanged.UTR;
                            vModel.Reference = message.ClientChanged.Reference;
                            vModel.Refresh();
                        }
                        else
                        {
                            // Removing through the view removes the tile from its source list and
                            // updates the display without a separate Refresh.
                            ExistingClients.Result.Remove(vModel);
                            allClients.Remove(message.ClientChanged);
                        }
                    }

                    PracticeStats.RefreshPracticeStats();
                }
            }

            NotifyOfPropertyChange(() => ExistingClients.Result);
        }

        /// <summary>
        /// Updates only the tile's protection flag. The next CheckClientIsProtected call for this
        /// client reads that flag.
        /// </summary>
        public void Handle(ClientPasswordChangedEvent message)
        {
            if(message!= null)
            {
                var vModel = ExistingClients.Result.SourceCollection.OfType<ClientTileViewModel>().FirstOrDefault(x => x.Id == message.ClientId);
                vModel.IsProtected = message.IsProtected;
                vModel.Refresh();
            }
        }

        /// <summary>
        /// Starts a fresh notification load. The change notification makes bindings move to the new
        /// wrapper instead of the old one.
        /// </summary>
        public void Handle(RequerySystemNotifications message)
        {
            if(message != null)
            {
                Notifications =
                    new NotifyTaskCompletion<BindableCollection<NotificationEntity>>(GetNotificationData());
                NotifyOfPropertyChange(() => Notifications);
            }
        }

        public PracticeStatsViewModel PracticeStats { get; private set; }

        #region Properties

        private int clientDisplayType;

        /// <summary>
        /// Chooses which tile fields the search text matches: 0 and 2 search name, reference and
        /// UTR, and 1 searches name only. Any other value hides every tile while search text is
        /// set. The setter saves the value but does not refresh the view, so the new rule applies
        /// on the next refresh.
        /// </summary>
        public int ClientDisplayType
        {
            get
            {
                return clientDisplayType;
            }
            set
            {
                if (clientDisplayType != value)
                {
                    clientDisplayType = value;

                    // update client display
                    dataRepository.Settings.UserSettings.ClientDisplayType = value;

                    NotifyOfPropertyChange(() => ClientDisplayType);
                }
            }
        }

        private string clientFilterCriteria;

        public string ClientFilterCriteria
        {
            get
            {
                return clientFilterCriteria;
            }
            set
            {
                if (clientFilterCriteria != value)
                {
                    clientFilterCriteria = value;

                    // The field is assigned first because ClientFilter reads it during this
                    // Refresh.
                    ExistingClients.Result.Refresh();

                    NotifyOfPropertyChange(() => ClientFilterCriteria);
                    // CanClearFilter is computed, so it needs its own notification for the clear
                    // action to enable or disable.
                    NotifyOfPropertyChange(() => CanClearFilter);
                }
            }
        }

        public bool CanClearFilter
        {
            get { return !string.IsNullOrEmpty(ClientFilterCriteria); }
        }

        public void ClearFilter()
        {
            // Goes through the setter so the view refreshes and the guard updates. Null and empty
            // both count as no search text.
            ClientFilterCriteria = string.Empty;
        }

        /// <summary>
        /// The type toggles start on, so every client type shows until one is turned off.
        /// </summary>
        private bool displaySoleTrades = true;

        public bool DisplaySoleTrades
        {
            get { return displaySoleTrades; }
            set
            {
                if (displaySoleTrades != value)
                {
                    displaySoleTrades = value;

                    // Reruns the filter. When a type's toggle is off, tiles of that type are
                    // hidden whatever the search text.
                    ExistingClients.Result.Refresh();
                }
            }
        }

        private bool displayPartnerships = true;

        public bool DisplayPartnerships
        {
            get { return displayPartnerships; }
            set
            {
                if (displayPartnerships != value)
                {
                    displayPartnerships = value;

                    ExistingClients.Result.Refresh();
                }
            }
        }

        private bool displayCompanies = true;

        public bool DisplayCompanies
        {
            get { return displayCompanies; }
            set
            {
                if (displayCompanies != value)
                {
                    displayCompanies = value;

                    ExistingClients.Result.Refresh();
                }
            }
        }

        private ClientTileViewModel selectedListClient;

        public ClientTileViewModel SelectedListClient
        {
            get { return selectedListClient; }
            set
            {
                // Assigned without an equality check, so every set re-raises the guard for
                // ViewClientAsync.
                selectedListClient = value;

                NotifyOfPropertyChange(() => CanViewClientAsync);
            }
        }

        /// <summary>
        /// Guard named after the action, so the framework enables ViewClientAsync only while a tile
        /// is selected.
        /// </summary>
        public bool CanViewClientAsync { get { return SelectedListClient != null; } }

        public async Task ViewClientAsync()
        {
            if (SelectedListClient != null)
            {
                await DisplayClientSummaryAsync(SelectedListClient);
            }
        }

        public IEnumerable<List<ClientTileViewModel>> TmpData { get; private set; }

        #endregion

        #region Actions

        public void BulkImport()
        {
            messagingService.DisplayDialog<BulkImportViewModel>(false);
        }

        public void DeletedClients()
        {
            messagingService.DisplayDialog<ClientsRecycleBinViewModel>(false);
        }

        #endregion Actions

        /// <summary>
        /// True when the user holds either the bulk-import or the hard-delete permission, the two
        /// permissions tied to the actions above.
        /// </summary>
        public bool HasActions
        {
            get { return this.permissionService.HasPermission(SolneTraPermission.CanBulkImportVatPeriods) || this.permissionService.HasPermission(SolneTraPermission.CanHardDeleteClient); }
        }

        public NotifyTaskCompletion<BindableCollection<NotificationEntity>> Notifications { get; private set; }

        /// <summary>
        /// The service call is awaited before the local removal, so if dismissing throws, the
        /// notification stays listed.
        /// </summary>
        public async Task DismissNotificationAsync(NotificationEntity notification)
        {
            if (notification != null)
            {
                await systemNotificationService.DismissNotificationAsync(notification);

                Notifications.Result.Remove(notification);
                NotifyOfPropertyChange(() => Notifications);
            }
        }

        /// <summary>
        /// Users with licence access get a settings window event published on the UI thread, and
        /// others get a message. Both services are resolved from IoC here instead of from the
        /// injected fields.
        /// </summary>
        public async Task NavigateToLicenceScreenAsync()
        {
            if (permissionService.HasPermission(SolneTraPermission.CanAccessLicenceSettings))
            {
                await IoC.Get<IEventAggregator>()
                    .PublishOnUIThreadAsync(new WindowControlClickEvent(WindowControlEvent.Settings, true));
            }
            else
            {
                IoC.Get<IMessagingService>()
                    .ShowMessage("You do not have permissions to view system licence details",
                        DialogType.Message, null, false);
            }
        }

        /// <summary>
        /// Loads all clients once, keeps the entities in allClients, and returns the default view
        /// over a new list of tiles. Because the source is a List, GetDefaultView returns a
        /// ListCollectionView, which the cast requires. That list is what AddNewItem and Remove
        /// later change.
        /// </summary>
        private async Task<ListCollectionView> GetClientData()
        {
            var clients = await dataRepository.Clients.GetAllClientsAsync();
            allClients = clients.ToList();

            return
                (ListCollectionView)
                    CollectionViewSource.GetDefaultView(
                        clients.Select(
                            c =>
                                new ClientTileViewModel
                                {
                                    Id = c.Id,
                                    ClientName = c.DisplayName,
                                    UTR = c.UTR,
                                    Reference = c.Reference,
                                    IsProtected = c.Password != null,
                                    ImageSource = Functions.GetProfileImage(c),
                                    ClientType = Functions.GetClientType(c)
                                }
                            ).ToList());
        }

        /// <summary>
        /// In CT mode it returns an empty collection and calls no service. Otherwise the VAT
        /// licence expiry check is awaited to completion before the notifications are fetched.
        /// </summary>
        private async Task<BindableCollection<NotificationEntity>> GetNotificationData()
        {
            // no notifications
            if (dataRepository.Settings.IsRunningCTMode)
                return new BindableCollection<NotificationEntity>();

            await licenceService.CheckForLicenceExpireMessagesAsync(LicenceType.VAT);

            return new BindableCollection<NotificationEntity>(await systemNotificationService.GetAllNotificationsAsync());
        }

        /// <summary>
        /// Called by the view for each item on every Refresh. A tile is hidden when its type toggle
        /// is off. Otherwise, with search text set, it shows only on a case-insensitive substring
        /// match in the fields that clientDisplayType selects. Items that are not tiles always
        /// show. For example, text "ab" with display type 1 shows a tile named "Abbot Ltd" but
        /// hides one where only the reference contains "AB".
        /// </summary>
        private bool ClientFilter(object obj)
        {
            var display = true;
            var client = obj as ClientTileViewModel;
            if (client != null)
            {
                // display if of correct type
                if (client.ClientType == ClientType.SoleTrade && !displaySoleTrades)
                    display = false;

                if (client.ClientType == ClientType.Partnership && !displayPartnerships)
                    display = false;

                if (client.ClientType == ClientType.Company && !displayCompanies)
                    display = false;

                if (display)
                {
                    // Each tile shown by type receives the current search text, including when the
                    // text is empty.
                    client.SearchCriteria = ClientFilterCriteria;
                    if (!string.IsNullOrEmpty(ClientFilterCriteria))
                    {
                        // filter by search string
                        display = false;
                        // ToLower uses the current culture, on both the search text and the field
                        // values.
                        var criteria = ClientFilterCriteria.ToLower();
                        switch (clientDisplayType)
                        {
                            case 0: // Name, Ref & UTR
                            case 2: // Name, Ref & UTR (2 lines)
                                if ((client.ClientName != null && client.ClientName.ToLower().Contains(criteria)) ||
                                    (client.Reference != null && client.Reference.ToLower().Contains(criteria)) ||
                                    (client.UTR != null && client.UTR.ToLower().Contains(criteria)))
                                    display = true;
                                break;
                            case 1: // Name
                                if (client.ClientName != null && client.ClientName.ToLower().Contains(criteria))
                                    display = true;
                                break;
                        }
                    }
                    else
                        display = true;
                }
            }

            return display;
        }

        /// <summary>
        /// Lazily splits the list into consecutive copied chunks of nSize, with a shorter last
        /// chunk. For example, 14 tiles with the default 6 give chunks of 6, 6 and 2. An empty list
        /// yields nothing, and nSize must be positive.
        /// </summary>
        public IEnumerable<List<ClientTileViewModel>> SplitList(List<ClientTileViewModel> locations, int nSize = 6)
        {
            for (var i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        #region Handlers

        /// <summary>
        /// Navigates by client id with an empty title and passes SkipApiLookup as the
        /// skip-obligation-check option. It applies the same password check as tile selection.
        /// </summary>
        public async void Handle(ChangeClientEvent message)
        {
            if (message != null && CheckClientIsProtected(message.ClientId))
                await screenNavigationService.NavigateToViewAsync<ClientSummaryViewModel>("",
                    new Dictionary<InitialiseOption, object>
                    {
                        {InitialiseOption.ClientId, message.ClientId},
                        {InitialiseOption.SkipObligationCheck, message.SkipApiLookup}
                    });
        }

        /// <summary>
        /// Returns true unless a password dialog is shown and not confirmed, and a null dialog
        /// result counts as false. Clients with no tile, unprotected clients and tiles already
        /// unlocked pass without a prompt. The outcome is stored on the tile, so one successful
        /// entry lasts for that tile's lifetime.
        /// </summary>
        private bool CheckClientIsProtected(int clientId)
        {
            var result = true;
            var selectedClient =
                ExistingClients.Result.SourceCollection.OfType<ClientTileViewModel>()
                    .FirstOrDefault(x => x.Id == clientId);
            if (selectedClient != null && selectedClient.IsProtected && !selectedClient.PasswordHasBeenEntered)
            {
                var clientPasswordViewModel = new ClientPasswordViewModel(clientId, dataRepository, messagingService);
                result = messagingService.DisplayDialog(clientPasswordViewModel, false).GetValueOrDefault();
                selectedClient.PasswordHasBeenEntered = result;
            }
            return result;
        }

        #endregion Handlers
    }

    /// <summary>
    /// Orders client tiles by ClientName with culture-sensitive string comparison. SortOrder 0
    /// sorts ascending and any other value sorts descending, and SortOrder can be changed after
    /// construction.
    /// </summary>
    public class CustomerSorter : IComparer
    {
        #region Constructor

        public CustomerSorter(int sortOder)
        {
            SortOrder = sortOder;
        }

        #endregion

        public int SortOrder { get; set; }

        public int Compare(object x, object y)
        {
            var ct1 = x as ClientTileViewModel;
            var ct2 = y as ClientTileViewModel;

            if (SortOrder == 0)
                return ct1.ClientName.CompareTo(ct2.ClientName);

            return ct2.ClientName.CompareTo(ct1.ClientName);
        }
    }
}
