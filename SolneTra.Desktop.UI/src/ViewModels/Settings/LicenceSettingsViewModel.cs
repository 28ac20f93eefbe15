/*
 * Backs the Licence details tab of the settings screen. It loads invoice details and then two
 * licence lists: the active licences as a bindable collection and the non-active ones as a
 * collection view. Both lists are wrapped in NotifyTaskCompletion so the view can bind while they
 * load. The non-active view hides licences that expired before today unless IncludeExpiredLicences
 * is set. Activating or deactivating a licence calls the licence service and moves the entity
 * between the two lists in memory. After either action, the logged-in user's permissions are
 * reloaded and the VAT licence notifications are rebuilt. Renewing opens a payment dialog, reloads
 * invoices and the non-active list, and can activate the newly bought licence straight away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    [Export(typeof(ISettingTab))]
    public class LicenceSettingsViewModel : Screen, ISettingTab
    {
        /// <summary>
        /// Today's date at midnight, fixed when the view model is built. A licence expiring at any
        /// time today or later passes the filter, and one that expired yesterday is hidden.
        /// </summary>
        private readonly DateTime expireDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
        private readonly IEventAggregator eventAggregator;
        private readonly ILicenceService licenceService;
        private readonly IMessagingService messagingService;
        private readonly IPermissionService permissionService;
        private readonly IDataRepository dataRepository;
        private readonly ISystemNotificationService systemNotificationService;
        private readonly IPrintingService printingService;

        /// <summary>
        /// The Result of each wrapper holds the loaded list. Members that read Result, such as
        /// LicenceButtonText and the refresh calls, depend on the load having finished.
        /// </summary>
        private NotifyTaskCompletion<BindableCollection<LicenceEntity>> activelicences;
        private NotifyTaskCompletion<ICollectionView> nonActivelicences;
        private List<InvoiceDetailsEntity> invoiceDetails;
        private LicenceEntity selectedActivelicence;
        private LicenceEntity selectedNonActivelicence;
        private bool includeExpiredLicences;

        [ImportingConstructor]
        public LicenceSettingsViewModel(IEventAggregator eventAggregator,
            ILicenceService licenceService,
            IMessagingService messagingService,
            IPermissionService permissionService,
            IDataRepository dataRepository,
            ISystemNotificationService systemNotificationService,
            IPrintingService printingService)
        {
            DisplayName = "Licence details";
            this.eventAggregator = eventAggregator;
            this.licenceService = licenceService;
            this.messagingService = messagingService;
            this.permissionService = permissionService;
            this.dataRepository = dataRepository;
            this.systemNotificationService = systemNotificationService;
            this.printingService = printingService;
            Initialise();
        }

        /// <summary>
        /// Saving this tab only deletes the printing service's invoice folder; no licence data is
        /// written.
        /// </summary>
        public Task SaveDetailsAsync()
        {
            printingService.DeleteInvoiceFolder();
           return Task.CompletedTask;
        }

        /// <summary>
        /// Identifies this tab as tab 3 among the settings tabs.
        /// </summary>
        public int TabId => 3;

        private void Initialise()
        {
            // Invoice details are loaded before either list, because SetInvoiceDetails reads them
            // while each list's data is prepared.
            invoiceDetails = new List<InvoiceDetailsEntity>(licenceService.GetInvoiceDetailsAsync().Result);
            SelectedActivelicence = null;
            SelectedNonActivelicence = null;
            Activelicences =
                new NotifyTaskCompletion<BindableCollection<LicenceEntity>>(GetActivelicencesData());
            NonActivelicences =
                new NotifyTaskCompletion<ICollectionView>(GetNonActivelicencesData());
            NotifyOfPropertyChange(() => LicenceButtonText);
        }

        private async Task<BindableCollection<LicenceEntity>> GetActivelicencesData()
        {
            var result = await licenceService.GetActiveLicencesAsync();
            return new BindableCollection<LicenceEntity>(SetInvoiceDetails(result));
        }

        private async Task<ICollectionView> GetNonActivelicencesData()
        {
            var result = await licenceService.GetNonActiveLicencesAsync();
            // The view's filter is set before the view is returned, so the view never shows
            // unfiltered rows.
            var view = CollectionViewSource.GetDefaultView(SetInvoiceDetails(result));
            view.Filter = LicenceFilter;
            return view;
        }

        /// <summary>
        /// Changes the entities in place and returns the same sequence, marking a licence as having
        /// an invoice when any invoice's LicenceKey equals its VisibleId. A null list, or invoice
        /// details that are not yet loaded, leave it unchanged.
        /// </summary>
        private IEnumerable<LicenceEntity> SetInvoiceDetails(IEnumerable<LicenceEntity> list)
        {
            if (invoiceDetails != null && list != null)
            {
                foreach (var item in list)
                {
                    item.HasInvoiceDetails =
                        invoiceDetails.Any(
                            x =>
                                x.LicenceKey == item.VisibleId);
                }
            }

            return list;
        }

        /// <summary>
        /// Anything that is not a LicenceEntity is hidden. When expired licences are included,
        /// every licence is shown.
        /// </summary>
        private bool LicenceFilter(object obj)
        {
            var result = false;
            var licence = obj as LicenceEntity;

            if (licence != null)
            {
                if (includeExpiredLicences)
                {
                    result = true;
                }
                else
                {
                    result = licence.Expires >= expireDate;
                }
            }

            return result;
        }

        private async Task UpdatelicenceNotificationsAsync(LicenceType licenceType)
        {
            // Only VAT licences are handled. Old VAT notifications are removed, expiry messages
            // are checked again, and then listeners are told on the UI thread to query them. Any
            // other type throws, and the calling action's catch block shows the error.
            if (licenceType == LicenceType.VAT)
            {
                await systemNotificationService.RemoveNotificationsBasedOnTypeAsync(NotificationType.VATLicence);
                await licenceService.CheckForLicenceExpireMessagesAsync(licenceType);
                await eventAggregator.PublishOnUIThreadAsync(new RequerySystemNotifications(NotificationType.VATLicence));
            }
            else
            {
                throw new ApplicationException("Licence type not handled");
            }
        }

        #region Properties

        /// <summary>
        /// Shows the renew text whenever at least one active licence is loaded, and the purchase
        /// text otherwise.
        /// </summary>
        public string LicenceButtonText
        {
            get
            {
                if (activelicences.Result.Any())
                {
                    return "Renew licence";
                }

                return "Purchase new licence";
            }
        }

        public NotifyTaskCompletion<BindableCollection<LicenceEntity>> Activelicences
        {
            get { return activelicences; }
            private set
            {
                activelicences = value;
                NotifyOfPropertyChange(() => Activelicences);
            }
        }
        public NotifyTaskCompletion<ICollectionView> NonActivelicences
        {
            get { return nonActivelicences; }
            private set
            {
                nonActivelicences = value;
                NotifyOfPropertyChange(() => NonActivelicences);
            }
        }

        /// <summary>
        /// Also raises CanDeactivateLicenceAsync, the Caliburn.Micro guard for
        /// DeactivateLicenceAsync, so the button enables as soon as a licence is selected.
        /// </summary>
        public LicenceEntity SelectedActivelicence
        {
            get { return selectedActivelicence; }
            set
            {
                selectedActivelicence = value;
                NotifyOfPropertyChange(() => SelectedActivelicence);
                NotifyOfPropertyChange(() => CanDeactivateLicenceAsync);
            }
        }

        public void CheckIfSelectedItemIsClicked(object source)
        {
            if (source != null)
            {
                var dataGrid = source as DataGrid;

                // When exactly one row is selected and the mouse is over it, that row is
                // deselected, so clicking a selected row clears the selection.
                if (dataGrid != null && dataGrid.SelectedItems?.Count == 1)
                {
                    var row = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) as DataGridRow;
                    if (row.IsMouseOver)
                    {
                        row.IsSelected = false;
                    }
                }
            }
        }

        public LicenceEntity SelectedNonActivelicence
        {
            get { return selectedNonActivelicence; }
            set
            {
                selectedNonActivelicence = value;
                NotifyOfPropertyChange(() => SelectedNonActivelicence);
                NotifyOfPropertyChange(() => CanActivateLicenceAsync);
            }
        }

        /// <summary>
        /// Refresh runs the filter again over the non-active view, so expired licences appear or
        /// disappear at once.
        /// </summary>
        public bool IncludeExpiredLicences
        {
            get { return includeExpiredLicences; }
            set
            {
                if (includeExpiredLicences != value)
                {
                    includeExpiredLicences = value;
                    NotifyOfPropertyChange(() => includeExpiredLicences);
                    NonActivelicences.Result.Refresh();
                }
            }
        }

        #endregion

        #region Licence Actions

        /// <summary>
        /// Caliburn.Micro guards for the activate and deactivate actions, raised again by the
        /// selection setters.
        /// </summary>
        public bool CanActivateLicenceAsync => selectedNonActivelicence != null;
        public bool CanDeactivateLicenceAsync => selectedActivelicence !=null;

        public async Task DeactivateLicenceAsync()
        {
            try
            {
                // The licence type is read before the service call and used afterwards to rebuild
                // notifications. The entity is then moved locally from the active list into the
                // non-active view's source collection, without reloading either list.
                if (selectedActivelicence != null)
                {
                    var result = messagingService.ShowMessage(
                        "Are you sure you wish to deactivate the selected licence?",
                        DialogType.Question,
                        "Confirm");
                    if (result == DialogResponse.Yes)
                    {
                        LicenceType licenceType = selectedActivelicence.LicenceType;
                        await licenceService.DeactivateLicenceAsync(selectedActivelicence.Id);
                        ((IList)NonActivelicences.Result.SourceCollection).Add(selectedActivelicence);
                        Activelicences.Result.Remove(selectedActivelicence);
                        NotifyOfPropertyChange(() => Activelicences);
                        // Refreshing applies the filter, so a deactivated licence that has already
                        // expired stays hidden unless expired licences are included.
                        NonActivelicences.Result.Refresh();
                        await permissionService.LoadPermissionsAsync(dataRepository.Users.LoggedInUser.Id);
                        await UpdatelicenceNotificationsAsync(licenceType);
                        // The button text may switch to purchase once the last active licence is
                        // gone.
                        NotifyOfPropertyChange(() => LicenceButtonText);
                    }
                }
            }
            catch(Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        public async Task ActivateLicenceAsync()
        {
            await ActivateLicenceAsync(true);
        }

        /// <summary>
        /// The licence to renew is the only active licence when there is exactly one, replaced by
        /// the selected active licence when there is a selection. It stays null when there is
        /// neither.
        /// </summary>
        public async Task RenewLicenceAsync()
        {
            LicenceEntity entity = null;
            if (activelicences.Result.Count == 1)
            {
                entity = activelicences.Result[0];
            }

            if (selectedActivelicence != null)
            {
                entity = selectedActivelicence;
            }

            NewPaymentViewModel screen = new NewPaymentViewModel(dataRepository, licenceService,
                entity, messagingService);

            // Runs only when the dialog returns true. Invoices are reloaded before the non-active
            // list so the new list is flagged against them.
            if (messagingService.DisplayDialog(screen).GetValueOrDefault())
            {
                invoiceDetails = new List<InvoiceDetailsEntity>(licenceService.GetInvoiceDetailsAsync().Result);
                NonActivelicences = new NotifyTaskCompletion<ICollectionView>(GetNonActivelicencesData());
                NotifyOfPropertyChange(() => NonActivelicences);

                // The new licence is selected and marked as invoiced. If the user agrees, it is
                // activated without a second confirmation.
                if (screen.NewLicence != null)
                {
                    SelectedNonActivelicence = screen.NewLicence;
                    SelectedNonActivelicence.HasInvoiceDetails = true;
                    var result = messagingService.ShowMessage("Do you wish to activate your new licence now?",
                              DialogType.Question,
                              "Activate");
                    if (result == DialogResponse.Yes)
                    {
                        await ActivateLicenceAsync(false);
                    }
                }
            }
        }

        #endregion

        #region Invoice Actions

        /// <summary>
        /// Prints only when an invoice matching the licence's VisibleId is found and company
        /// details exist. Otherwise nothing happens.
        /// </summary>
        public async Task PrintInvoiceAsync(LicenceEntity entity)
        {
            if (entity != null)
            {
                var companyDetails = await dataRepository.Settings.GetCompanyDetailsAsync();
                InvoiceDetailsEntity details =
                    invoiceDetails.FirstOrDefault(
                        x =>
                            x.LicenceKey == entity.VisibleId);

                if (details != null && companyDetails != null)
                {
                    printingService.PrintInvoice(details, companyDetails, true);
                }
            }
        }

        #endregion

        #region Import Actions

        public async Task ImportLicenceAsync()
        {
            try
            {
                var ofd = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "Licence files (*.lic)|*.lic|All files (*.*)|*.*",
                    DefaultExt = "*.lic"
                };

                // After an import, the non-active list is loaded again from the service, replacing
                // the old wrapper.
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    await licenceService.ImportLicenceAsync(ofd.FileName);
                    NonActivelicences = new NotifyTaskCompletion<ICollectionView>(GetNonActivelicencesData());
                    NotifyOfPropertyChange(() => NonActivelicences);
                    messagingService.ShowMessage("Licence successfully imported.", DialogType.Message);
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        #endregion

        #region Testing Actions

        /// <summary>
        /// Exposes the repository's development-mode flag for the delete-all testing action.
        /// </summary>
        public bool CanViewDeleteAll
        {
            get
            {
                return dataRepository.Settings.IsRunningInDevMode;
            }
        }

        public async Task DeleteAllLicenceAsync()
        {
            var result = messagingService.ShowMessage(
                      "Are you sure you wish to delete all available licences?",
                      DialogType.Question,
                      "Confirm");
            if (result == DialogResponse.Yes)
            {
                await licenceService.DeleteAllAvailableLicencesAsync();
                // The list is rebuilt after the delete so the view reflects what the service now
                // holds.
                NonActivelicences = new NotifyTaskCompletion<ICollectionView>(GetNonActivelicencesData());
                NonActivelicences.Result.Refresh();
            }
        }

        #endregion

        /// <summary>
        /// When displayConfirmation is false, the question is skipped and the activation proceeds,
        /// as used after a renewal. When it is true, the activation goes ahead only on Yes.
        /// </summary>
        private async Task ActivateLicenceAsync(bool displayConfirmation)
        {

            try
            {
                bool displayMessage = true;
                if (displayConfirmation)
                {
                    var result = messagingService.ShowMessage(
                        "Are you sure you wish to activate the selected licence?",
                        DialogType.Question,
                        "Confirm");
                    displayMessage = result == DialogResponse.Yes;
                }

                if (selectedNonActivelicence != null && displayMessage)
                {
                    LicenceType licenceType = selectedNonActivelicence.LicenceType;
                    await licenceService.ActivateLicenceAsync(selectedNonActivelicence.Id);
                    // Only one licence of each type stays active: any active ones of the same type
                    // are taken out of the active list, and the reloaded inactive list already
                    // holds them, as activation has just deactivated them in storage.
                    var inactiveList =
                        Activelicences.Result.Where(x => x.LicenceType == selectedNonActivelicence.LicenceType)
                            .ToList();
                    Activelicences.Result.RemoveRange(inactiveList);
                    Activelicences.Result.Add(selectedNonActivelicence);
                    NonActivelicences = new NotifyTaskCompletion<ICollectionView>(GetNonActivelicencesData());

                    // BindableCollection.Refresh raises a reset, so bound grids redraw after the
                    // range removal and the addition.
                    Activelicences.Result.Refresh();
                    NonActivelicences.Result.Refresh();
                    await permissionService.LoadPermissionsAsync(dataRepository.Users.LoggedInUser.Id);
                    await UpdatelicenceNotificationsAsync(licenceType);
                }

                // These notifications are raised even when nothing was activated, which is
                // harmless and keeps the bindings current.
                NotifyOfPropertyChange(() => Activelicences);
                NotifyOfPropertyChange(() => NonActivelicences);
                NotifyOfPropertyChange(() => LicenceButtonText);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }
    }
}
