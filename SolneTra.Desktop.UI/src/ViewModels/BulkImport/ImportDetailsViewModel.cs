/*
 * Shows the rows of one bulk VAT import from its history record and lets the user jump from a row
 * to that client's VAT period. On activation it looks up the display name of the user who ran the
 * import and then starts loading the import's items. The view binds to the result through a
 * NotifyTaskCompletion wrapper, so loading does not block activation. Close and
 * ViewObligationPeriodAsyn both end by closing the parent Screen, which is expected to be the
 * dialog hosting this view model.
 */
namespace SolneTra.Desktop.UI.ViewModels.BulkImport
{
    using Caliburn.Micro;
    using Common.UI.Events;
    using SolneTra.Common.UI;
    using SolneTra.Common.UI.Helpers;
    using SolneTra.Common.UI.Interfaces;
    using SolneTra.Desktop.UI.ViewModels.Clients;
    using System.Threading.Tasks;
    using SolneTra.Domain;
    using SolneTra.Domain.Interfaces;
    using SolneTra.Domain.Models;
    using System.Collections.Generic;

    internal class ImportDetailsViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger logger;

        /// <summary>
        /// Wraps the running load task. Each activation replaces it rather than updating it, and
        /// the setter raises the change notification.
        /// </summary>
        private NotifyTaskCompletion<IEnumerable<VatImportItemDetail>> importDetails;

        public ImportDetailsViewModel(BulkImportHistoryEntity bulkImportHistory, IDataRepository dataRepository, IScreenNavigationService screenNavigationService, IEventAggregator eventAggregator, ILogger logger)
        {
            this.dataRepository = dataRepository;
            this.screenNavigationService = screenNavigationService;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            this.BulkImportHistory = bulkImportHistory;
        }


        /// <summary>
        /// Nothing loads without a history record. With one, CreatedBy is set and notified before
        /// the item load starts, and every activation starts a fresh load.
        /// </summary>
        protected override async void OnActivate()
        {
            base.OnActivate();

            if (this.BulkImportHistory != null)
            {
                this.CreatedBy = await this.dataRepository.Users.GetUserDisplayNameAsync(this.BulkImportHistory.UserId);
                this.NotifyOfPropertyChange(() => this.CreatedBy);

                this.ImportDetails = new NotifyTaskCompletion<IEnumerable<VatImportItemDetail>>(this.GetImportDetails(this.BulkImportHistory.Id));
            }
        }

        public VatImportItemDetail SelectedVatImportItemDetail { get; set; }

        public BulkImportHistoryEntity BulkImportHistory { get; }

        public string CreatedBy { get; private set; }

        public NotifyTaskCompletion<IEnumerable<VatImportItemDetail>> ImportDetails
        {
            get
            {
                return this.importDetails;
            }

            private set
            {
                this.importDetails = value;
                this.NotifyOfPropertyChange("ImportDetails");
            }
        }

        public void Close()
        {
            Screen dialog = this.Parent as Screen;

            if (dialog != null)
            {
                dialog.TryClose(false);
            }
        }

        public async Task ViewObligationPeriodAsyn()
        {
            // With no selection, or with a row for a deleted client, nothing happens and the
            // dialog stays open.
            if (this.SelectedVatImportItemDetail != null 
                && this.SelectedVatImportItemDetail.IsDeletedClient == false)
            {
                await this.screenNavigationService.NavigateToViewAsync<ClientSummaryViewModel>(
                    this.SelectedVatImportItemDetail.ClientName,
                    new Dictionary<InitialiseOption, object> 
                    {
                        { InitialiseOption.ClientId, this.SelectedVatImportItemDetail.ClientId },
                        { InitialiseOption.RemoveBackNavigation, true } // hides back btn in summary
                    });

                // Published after navigation so the client summary opened above receives the
                // period to show in its VAT module.
                await this.eventAggregator.PublishOnUIThreadAsync(new ChangeClientViewEvent(ModuleType.VAT, this.SelectedVatImportItemDetail.PeriodId));

                Screen dialog = this.Parent as Screen;

                if (dialog != null)
                {
                    // Closes with true, whereas Close passes false.
                    dialog.TryClose(true);
                }
            }
        }

        private async Task<IEnumerable<VatImportItemDetail>> GetImportDetails(int historyId)
        {
            try
            {
                // Copies the repository result into a List so the view gets a materialised
                // collection.
                return new List<VatImportItemDetail>(await this.dataRepository.VAT.GetImportItemsAsync(historyId));        
            }
            catch(System.Exception e)
            {
                this.logger.Error(e);
            }

            // Reached only after an exception has been logged, so a failed load yields a null
            // result rather than an empty list.
            return null;
        }
    }
}
