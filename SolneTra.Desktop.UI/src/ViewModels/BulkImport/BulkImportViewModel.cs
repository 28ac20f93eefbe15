/*
 * Lists the history of bulk VAT imports and starts new ones. Each activation starts an async load
 * of the history from the data repository and wraps the pending task in the bindable
 * BulkImportHistory property. NewBulkImport needs exactly one imported IVatImportBulkService; it
 * runs that service's Import and then starts a fresh history load. ViewImportDetails opens a
 * dialog for the selected history row and closes the parent screen when the dialog returns true.
 * Errors during loading are logged and turn into a null collection instead of reaching the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.BulkImport;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.BulkImport
{
    [Export(typeof(BulkImportViewModel))]
    internal class BulkImportViewModel : Screen
    {

        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        /// <summary>
        /// MEF fills this with every exported IVatImportBulkService, so the count depends on what
        /// the container finds; NewBulkImport accepts only exactly one.
        /// </summary>
        private readonly IEnumerable<IVatImportBulkService> bulkImportServices;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger logger;
        /// <summary>
        /// Replaced with a new wrapper on each reload rather than changed in place, so the setter's
        /// notification is what makes the view rebind.
        /// </summary>
        private NotifyTaskCompletion<BindableCollection<BulkImportHistoryEntity>> bulkImportHistory;

        [ImportingConstructor]
        public BulkImportViewModel([ImportMany(typeof(IVatImportBulkService))]IEnumerable<IVatImportBulkService> bulkImportServices, IDataRepository dataRepository, IMessagingService messagingService, IScreenNavigationService screenNavigationService, IEventAggregator eventAggregator, ILogger logger)
        {
            this.dataRepository = dataRepository;
            this.screenNavigationService = screenNavigationService;
            this.eventAggregator = eventAggregator;
            this.messagingService = messagingService;
            this.bulkImportServices = bulkImportServices;
            this.logger = logger;
        }

        protected override void OnActivate()
        {
            // Starting the load here means the list is refreshed every time the screen is
            // activated again, not only the first time.
            BulkImportHistory = new NotifyTaskCompletion<BindableCollection<BulkImportHistoryEntity>>(GetBulkImportHistoryData());
            base.OnActivate();
        }

        /// <summary>
        /// Has no change notification; ViewImportDetails reads whatever row is set at the moment it
        /// runs.
        /// </summary>
        public BulkImportHistoryEntity SelectedBulkRow { get; set; }

        public NotifyTaskCompletion<BindableCollection<BulkImportHistoryEntity>> BulkImportHistory
        {
            get => bulkImportHistory;
            private set
            {
                bulkImportHistory = value;
                // The property name is passed as a literal string, so renaming the property means
                // changing this string too.
                NotifyOfPropertyChange("BulkImportHistory");
            }
        }

        public void NewBulkImport()
        {
            // Both zero services and a null sequence count as an error shown to the user, and so
            // do several services; only a single service gets past these two checks.
            if (bulkImportServices == null || !bulkImportServices.Any())
            {
                messagingService.ShowMessage("No bulk import services located", DialogType.Error);
                return;
            }
            if (bulkImportServices.Count() > 1)
            {
                messagingService.ShowMessage("Multiple bulk import services located", DialogType.Error);
                return;
            }

            var bulkImportService = bulkImportServices.First();

            try
            {
                // The history reload runs only after Import returns normally; if Import throws,
                // the exception is displayed and the current history stays bound.
                bulkImportService.Import();
                BulkImportHistory = new NotifyTaskCompletion<BindableCollection<BulkImportHistoryEntity>>(GetBulkImportHistoryData());
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        public void Close()
        {
            // Closes the parent screen that hosts this one, not this screen directly; with no
            // Screen parent nothing happens.
            if (Parent is Screen screen)
            {
                screen.TryClose(false);
            }
        }

        public void ViewImportDetails()
        {
            if (SelectedBulkRow == null) return;
            // The dialog result is compared with true, so both false and null keep this screen
            // open.
            var result = messagingService.DisplayDialog(new ImportDetailsViewModel(SelectedBulkRow, dataRepository, screenNavigationService, eventAggregator, logger));
            if (result == true)
            {
                Close();
            }
        }

        /// <summary>
        /// Repository errors are logged and swallowed, so the wrapped task completes with a null
        /// result instead of faulting.
        /// </summary>
        private async Task<BindableCollection<BulkImportHistoryEntity>> GetBulkImportHistoryData()
        {
            try
            {
                return new BindableCollection<BulkImportHistoryEntity>(await dataRepository.VAT.GetBulkImportHistoryAsync());
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return null;
        }
    }
}
