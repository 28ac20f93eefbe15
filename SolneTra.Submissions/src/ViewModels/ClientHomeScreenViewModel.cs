/*
 * Shows one client's pending and completed submissions as a screen found through the
 * IClientHomeScreen export. Initialise only stores the client id, and each activation loads both
 * lists through InitialiseAsync. Pending items are wrapped so that ticking one updates the count
 * and the submit guard. Completed items sit in a filtered ICollectionView that GridFilter limits
 * by date range and status. Picking a row in either list clears the other list's selection and
 * rebuilds the request and response detail screens, while submit and reset go through the domain
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Newtonsoft.Json;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Model;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Interfaces;
using SolneTra.Hmrc.Domain.Models;
using SolneTra.Hmrc.Domain.Models.VAT;

namespace SolneTra.Submissions.ViewModels
{
    [Export(typeof(IClientHomeScreen))]
    internal class ClientHomeScreenViewModel : Screen, IClientHomeScreen
    {
        #region Initialisation

        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly IDomainService domainService;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IPrintingService printingService;

        [ImportingConstructor]
        public ClientHomeScreenViewModel(IDataRepository dataRepository, IMessagingService messagingService, IScreenNavigationService screenNavigationService, IDomainService domainService, IEventAggregator eventAggregator, IPrintingService printingService)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.domainService = domainService;
            this.screenNavigationService = screenNavigationService;
            this.eventAggregator = eventAggregator;
            this.printingService = printingService;

            DisplayName = "Submissions";
        }

        public string Icon { get { return "CloudSync"; } }

        public string ToolTip { get { return "View pending and previous submissions"; } }

        public int Priority { get { return 500; } }

        public bool IsEnabled { get { return true; } }

        public bool IsAvailableForClient(ClientEntity client)
        {
            return true;
        }

        public ModuleType ModuleType { get { return ModuleType.Submission; } }

        /// <summary>
        /// The pending list is searched first, so if an id matches in both lists the pending row is
        /// selected. This must run after activation has loaded the lists.
        /// </summary>
        public void SetupView(int id)
        {
            var pending = PendingSubmissions.FirstOrDefault(x => x.Model.Id == id);
            if (pending != null)
            {
                this.SelectedPendingSubmission = pending;
                this.NotifyOfPropertyChange<SelectableSubmissionEntity>(() => SelectedPendingSubmission);
            }
            else
            {
                // SourceCollection holds every completed submission, including rows the filter
                // currently hides, so a hidden row can still be found and then made visible.
                var previous = PreviousSubmissions.SourceCollection.Cast<SubmissionEntity>().FirstOrDefault(x => x.Id == id);
                if (previous != null)
                {
                    // This widens the start of the date range so the selected row passes the grid
                    // filter. It goes through the property, so the grid is refreshed.
                    if (previous.DateStatusUpdated.GetValueOrDefault().Date < filterFrom.Date)
                    {
                        // For example, if From is 1 March and the row was updated on 10 January,
                        // From becomes 10 January. A row with no status date gives
                        // DateTime.MinValue here, which moves From to the earliest possible date.
                        FilterFrom = previous.DateStatusUpdated.GetValueOrDefault().Date;
                    }
                    this.SelectedPreviousSubmission = previous;
                    this.NotifyOfPropertyChange<SubmissionEntity>(() => SelectedPreviousSubmission);
                }
            }
        }

        /// <summary>
        /// No data is loaded here; the id is only used when the screen activates. It must therefore
        /// be set before activation to load the right client.
        /// </summary>
        public void Initialise(int clientId, bool skipOptionalInitialisation = false)
        {
            this.clientId = clientId;
        }

        public void ResetView()
        {
        }

        /// <summary>
        /// Every activation reloads both lists, which resets the date range and the status flags
        /// and clears the selection.
        /// </summary>
        protected override async void OnActivate()
        {
            await InitialiseAsync(clientId);
        }

        #endregion Initialisation

        #region Properties

        /// <summary>
        /// There is no equality check, so every set raises notifications and goes through
        /// SetSelectedSubmission, which clears the completed-list selection.
        /// </summary>
        public SelectableSubmissionEntity SelectedPendingSubmission
        {
            get { return selectedPendingSubmission; }
            set
            {
                selectedPendingSubmission = value;
                NotifyOfPropertyChange(() => CanResetHmrcStatusAsync);
                NotifyOfPropertyChange(() => SelectedPendingSubmission);
                this.SetSelectedSubmission(true);
            }
        }

        /// <summary>
        /// Setting null here also clears SelectedSubmission, because SetSelectedSubmission(false)
        /// then finds no row to show.
        /// </summary>
        public SubmissionEntity SelectedPreviousSubmission
        {
            get { return selectedPreviousSubmission; }
            set
            {
                selectedPreviousSubmission = value;
                this.SetSelectedSubmission(false);
                NotifyOfPropertyChange(() => SelectedPreviousSubmission);
            }
        }

        /// <summary>
        /// This is the row whose details are shown and printed, taken from whichever list was
        /// picked last.
        /// </summary>
        public SubmissionEntity SelectedSubmission
        {
            get { return selectedSubmission; }
            set
            {
                selectedSubmission = value;
                NotifyOfPropertyChange(() => SelectedSubmission);
                NotifyOfPropertyChange(() => CanPrintSubmissionDetailsAsync);
            }
        }

        /// <summary>
        /// Under Caliburn.Micro conventions this guards the PrintSubmissionDetailsAsync action. A
        /// submission with status None cannot be printed.
        /// </summary>
        public bool CanPrintSubmissionDetailsAsync => this.SelectedSubmission != null && this.SelectedSubmission.Status != SubmissionStatus.None;

        public BindableCollection<SelectableSubmissionEntity> PendingSubmissions { get; private set; }

        public ICollectionView PreviousSubmissions { get; private set; }

        /// <summary>
        /// This counts ticked pending items, which differs from the highlighted row. It is 0 before
        /// the first load.
        /// </summary>
        public int SelectedCount
        {
            get { return this.PendingSubmissions == null ? 0 : this.PendingSubmissions.Count(x => x.IsSelected); }
        }

        public bool CanSubmitToHMRCAsync { get { return SelectedCount > 0; } }

        public bool CanResetHmrcStatusAsync { get { return this.SelectedPendingSubmission != null; } }

        /// <summary>
        /// These child screens have private setters that raise no notification, so
        /// SetSelectedSubmission raises it after setting them.
        /// </summary>
        public Screen RequestDetails { get; private set; }

        public Screen ResponseDetails { get; private set; }

        #endregion Properties

        #region Submit to HMRC

        public async Task SubmitToHMRCAsync()
        {
            // The ticked submissions are taken once, so finally still finds them after the
            // reload replaces PendingSubmissions.
            var submissionsToSubmit = this.PendingSubmissions.Where(x => x.IsSelected).Select(x => x.Model).ToList();

            try
            {
                // With nothing ticked the domain call is skipped, but finally still reloads.
                if (submissionsToSubmit.Any())
                {
                    this.IsBusy = true;
                    var start = DateTime.Now;
                    await this.domainService.SubmitPendingSubmissionsAsync(submissionsToSubmit);
                    var end = DateTime.Now;

                    // This keeps the busy state up for about a second at least. For example, a 300
                    // ms submit waits a further 700 ms, while a 1200 ms submit gives -200 and no
                    // wait.
                    var delay = 1000 - (int)(end - start).TotalMilliseconds;
                    if (delay > 0)
                    {
                        await Task.Delay(delay);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is shown to the user, and finally still reloads so the lists match
                // what the domain service actually stored.
                messagingService.DisplayException(ex);
            }
            finally
            {
                // The reload replaces both collections, resets the filter range and clears any
                // selection, so the selection is restored only after it.
                await this.InitialiseAsync(this.clientId);
                // The first submitted item is looked up among the completed submissions, whether
                // or not the filter shows it. If it is not there yet, the selection stays null.
                this.SelectedPreviousSubmission = this.PreviousSubmissions.SourceCollection.Cast<SubmissionEntity>().FirstOrDefault(x => x.Id == submissionsToSubmit.First().Id);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// After the user confirms, the selected pending submission is reset and the related VAT
        /// period is set back to None. The item is then removed from the pending list.
        /// </summary>
        public async Task ResetHmrcStatusAsync()
        {
            try
            {
                if (this.selectedPendingSubmission != null)
                {
                    if (messagingService.ShowMessage("Are you sure you wish to reset the HMRC status?", DialogType.Question, "Confirm reset") == DialogResponse.Yes)
                    {
                        await this.domainService.ResetPendingSubmissionAsync(this.selectedPendingSubmission.Model);
                        // The event reads the Model from the selected pending item, so it must be
                        // published before that item is removed and the selection cleared.
                        await this.eventAggregator.PublishOnUIThreadAsync(new UpdatePeriodStatusChangedEvent(ModuleType.VAT, this.selectedPendingSubmission.Model.RelatedEntityId, null, PeriodStatus.None));
                        // Only the in-memory list is updated here; nothing is reloaded.
                        this.PendingSubmissions.Remove(this.selectedPendingSubmission);
                        this.SelectedPendingSubmission = null;
                        this.SelectedSubmission = null;
                        // The removed item may have been ticked, so the submit guard has to be
                        // recomputed.
                        NotifyOfPropertyChange(() => CanSubmitToHMRCAsync);
                        NotifyOfPropertyChange(() => CanResetHmrcStatusAsync);
                        NotifyOfPropertyChange(() => SelectedSubmission);
                        messagingService.ShowMessage("The HMRC status was successfully reset", DialogType.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the domain call fails, the steps after it do not run, and the item stays in
                // the list.
                messagingService.DisplayException(ex);
            }
        }

        #endregion Submit to HMRC

        #region Actions

        public async Task ViewRelatedPeriodAsync()
        {
            if (this.SelectedSubmission != null)
            {
                // This hands the related entity id to the VAT module's view.
                await this.screenNavigationService.NavigateToViewAsync(ModuleType.VAT, SelectedSubmission.RelatedEntityId);
            }
        }

        public async Task PrintSubmissionDetailsAsync()
        {
            if (this.SelectedSubmission == null)
            {
                return;
            }

            // The client comes from the repository's current client id rather than the id stored
            // by Initialise.
            var client = await this.dataRepository.Clients.GetClientAsync(this.dataRepository.CurrentClientId);
            var update = await this.dataRepository.VAT.GetUpdatePeriodAsync(this.SelectedSubmission.RelatedEntityId);

            // The selection and status are checked again after the awaits. Only VatPeriod
            // submissions print; any other case returns without a message.
            if (client != null && update != null && this.SelectedSubmission != null && this.SelectedSubmission.Status != SubmissionStatus.None && this.SelectedSubmission.SubmissionType == SubmissionType.VatPeriod)
            {
                this.printingService.PrintVATSubmissionReport(client as BusinessEntity, this.SelectedSubmission, update.PeriodStart, update.PeriodEnd);
            }
        }

        #endregion Actions

        #region Filtering

        /// <summary>
        /// The range always keeps From no later than To. Moving From past To drags To along with
        /// it, and the grid is refreshed either way.
        /// </summary>
        public DateTime FilterFrom
        {
            get { return filterFrom; }
            set
            {
                filterFrom = value;

                // Raising From above To changes the To field directly.
                if (filterFrom > filterTo)
                {
                    // Writing the field instead of the property keeps FilterTo's setter from
                    // running. For example, From moving to 1 May while To is 30 April sets To to 1
                    // May.
                    filterTo = filterFrom;

                    this.NotifyOfPropertyChange(() => FilterTo);
                }
                // The filter reads both dates through their properties, which already hold the new
                // values, so the refresh can come before the notification.
                this.RefreshGrid();

                this.NotifyOfPropertyChange("FilterFrom");
            }
        }

        public DateTime FilterTo
        {
            get { return filterTo; }
            set
            {
                filterTo = value;

                // Lowering To below From changes the From field directly.
                if (filterTo < filterFrom)
                {
                    // For example, To moving to 1 April while From is 15 April sets From to 1
                    // April.
                    filterFrom = filterTo;

                    this.NotifyOfPropertyChange(() => FilterFrom);
                }
                this.RefreshGrid();

                this.NotifyOfPropertyChange("FilterTo");
            }
        }

        /// <summary>
        /// The grid is refreshed only when the value actually changes.
        /// </summary>
        public bool DisplayAccepted
        {
            get { return displayAccepted; }
            set
            {
                if (displayAccepted != value)
                {
                    displayAccepted = value;
                    this.RefreshGrid();
                }
            }
        }

        public bool DisplayRejected
        {
            get { return displayRejected; }
            set
            {
                if (displayRejected != value)
                {
                    displayRejected = value;
                    this.RefreshGrid();
                }
            }
        }

        #endregion Filtering

        #region Properties (backing fields)

        private SelectableSubmissionEntity selectedPendingSubmission;
        private SubmissionEntity selectedSubmission;
        private SubmissionEntity selectedPreviousSubmission;

        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    this.NotifyOfPropertyChange(() => IsBusy);
                }
            }
        }

        #endregion Properties (backing fields)

        #region Private methods

        /// <summary>
        /// This is set by Initialise and read on each activation and after a submit.
        /// </summary>
        private int clientId;

        /// <summary>
        /// These stay DateTime.MinValue until InitialiseAsync sets them.
        /// </summary>
        private DateTime filterFrom;
        private DateTime filterTo;

        /// <summary>
        /// Both are false until InitialiseAsync sets them to true; false hides that status from the
        /// grid.
        /// </summary>
        private bool displayAccepted;
        private bool displayRejected;

        /// <summary>
        /// Each pending wrapper gets this as its callback, so any tick change updates the count and
        /// the submit guard.
        /// </summary>
        private void RefreshSelectedItems()
        {
            NotifyOfPropertyChange(() => SelectedCount);
            NotifyOfPropertyChange(() => CanSubmitToHMRCAsync);
        }

        private void RefreshGrid()
        {
            // On the first load the filter dates are set before this view exists, so the null
            // check skips the refresh then.
            if (this.PreviousSubmissions != null)
            {
                this.PreviousSubmissions.Refresh();
            }
        }

        /// <summary>
        /// A row passes only when its status date falls within the range, with both ends included,
        /// and its status is Accepted or Rejected with that flag on. Any other status is hidden.
        /// Objects that are not a SubmissionEntity always pass.
        /// </summary>
        private bool GridFilter(object obj)
        {
            var submission = obj as SubmissionEntity;
            if (submission != null)
            {
                // Only the date part is compared. For example, with To at 31 March, a row updated
                // at 15:00 on 31 March is kept. A row with no date becomes DateTime.MinValue and
                // is dropped unless From is also MinValue.
                if (submission.DateStatusUpdated.GetValueOrDefault().Date < FilterFrom || submission.DateStatusUpdated.GetValueOrDefault().Date > FilterTo)
                {
                    return false;
                }

                if (displayAccepted && submission.Status == SubmissionStatus.Accepted)
                {
                    return true;
                }

                if (displayRejected && submission.Status == SubmissionStatus.Rejected)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        private void SetSelectedSubmission(bool fromPending)
        {
            SubmissionEntity submission = null;

            if (fromPending)
            {
                // The other list's backing field is cleared directly rather than through its
                // setter, which would call back into this method.
                if (this.selectedPreviousSubmission != null)
                {
                    this.selectedPreviousSubmission = null;
                    this.NotifyOfPropertyChange(() => SelectedPreviousSubmission);
                }

                if (this.selectedPendingSubmission != null)
                {
                    submission = this.selectedPendingSubmission.Model;
                }
            }
            else
            {
                if (this.selectedPendingSubmission != null)
                {
                    this.selectedPendingSubmission = null;
                    this.NotifyOfPropertyChange(() => SelectedPendingSubmission);
                    this.NotifyOfPropertyChange(() => CanResetHmrcStatusAsync);
                }

                if (this.SelectedPreviousSubmission != null)
                {
                    submission = this.SelectedPreviousSubmission;
                }
            }

            this.SelectedSubmission = submission;

            if (submission != null)
            {
                // The request text is always read as a VAT period, whatever the SubmissionType.
                this.RequestDetails = new VatPeriodRequestViewModel(submission.Request);

                // Any status other than Rejected, and not only Accepted, gets the accepted
                // response view.
                if (submission.Status == SubmissionStatus.Rejected)
                {
                    this.ResponseDetails = new RejectedResponseViewModel(submission.Response);
                }
                else
                {
                    this.ResponseDetails = new AcceptedResponseViewModel(submission.CorrelationId, submission.Response);
                }
            }
            else
            {
                this.RequestDetails = null;
                this.ResponseDetails = null;
            }

            this.NotifyOfPropertyChange(() => RequestDetails);
            this.NotifyOfPropertyChange(() => ResponseDetails);
        }

        private async Task InitialiseAsync(int clientId)
        {
            // The order matters: pending items are wrapped first, then the filter is set, and the
            // view is created last, with its filter attached before any selection is reset.
            var pendingSubmissions = await this.dataRepository.Submissions.GetAllPendingSubmissionsAsync(clientId);
            if (pendingSubmissions.Any())
            {
                PendingSubmissions = new BindableCollection<SelectableSubmissionEntity>(pendingSubmissions.Select(x => new SelectableSubmissionEntity(x, RefreshSelectedItems)));
            }
            else
            {
                PendingSubmissions = new BindableCollection<SelectableSubmissionEntity>();
            }

            // For example, a setting of 3 on 15 June gives 15 March. On the first load To is still
            // MinValue, so setting From drags To to 15 March before the next line sets To to
            // today.
            FilterFrom = DateTime.Now.Date.AddMonths(dataRepository.Settings.UserSettings.FilterRangePayments * -1);
            FilterTo = DateTime.Now.Date;
            displayAccepted = true;
            displayRejected = true;

            var previousSubmissions = await this.dataRepository.Submissions.GetAllCompletedSubmissionsAsync(clientId);
            // GetDefaultView gives the shared default view over the loaded list, and assigning
            // Filter makes that view apply GridFilter.
            PreviousSubmissions = CollectionViewSource.GetDefaultView(previousSubmissions);
            this.PreviousSubmissions.Filter = GridFilter;
            // Setting this to null goes through SetSelectedSubmission(false), which also clears
            // the pending selection and the detail screens.
            this.SelectedPreviousSubmission = null;
            this.SelectedSubmission = null;

            NotifyOfPropertyChange(() => PendingSubmissions);
            NotifyOfPropertyChange(() => PreviousSubmissions);
            NotifyOfPropertyChange(() => SelectedCount);
            NotifyOfPropertyChange(() => DisplayAccepted);
            NotifyOfPropertyChange(() => DisplayRejected);
        }

        #endregion Private methods
    }
}
