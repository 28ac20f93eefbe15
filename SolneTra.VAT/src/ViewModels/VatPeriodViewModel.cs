/*
 * Drives the screen for one VAT update period, which keeps either a list of transactions or nine
 * summary boxes, depending on the period's data entry mode. InitialiseAsync records the period,
 * asks the domain service to check HMRC and then loads one of two things: the transactions,
 * through GetTransactionData into a filtered ListCollectionView from which a VatPeriod is built,
 * or the stored summary, from which the VatPeriod is built directly. Transaction edits pass
 * through UpdateTransactionDetailsAsync, which updates the view, the VatPeriod and the stored
 * liability together and then publishes UpdatePeriodStatusChangedEvent. Summary-box edits are
 * saved only by UpdateVatSummaryAsync, which runs on deactivation and at the start of
 * FinalisePeriodAsync. Handle listens for status events about the same period and refreshes the
 * bindings.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Extensions;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.VAT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace SolneTra.VAT.ViewModels
{
    /// <summary>
    /// Subscribed to the event aggregator in the constructor, so Handle also receives the
    /// UpdatePeriodStatusChangedEvent messages this class publishes for its own period.
    /// </summary>
    internal class VatPeriodViewModel
        : Screen, IHandle<UpdatePeriodStatusChangedEvent>
    {
        #region Constants
        /// <summary>
        /// Per-user setting behind DisplayLockedMessage; the constructor reads it with a default of
        /// true, and DismissNotificationAsync writes it as false.
        /// </summary>
        private const string DisplayNotificationsKey = "DisplayNotifications";
        #endregion

        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly IDomainService domainService;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IPrintingService printingService;

        /// <summary>
        /// GridFilter casts this wrapper's Enum back to VatTransactionType; null means no type
        /// filter.
        /// </summary>
        private EnumWrapper selectedTransactionTypesFilter;
        /// <summary>
        /// The period being shown; null until the first InitialiseAsync, and cleared briefly by
        /// ChangeDataEntryModeAsync to force a reload.
        /// </summary>
        private VatUpdatePeriodEntity updatePeriod;
        private VatTransactionEntity selectedTransaction;
        /// <summary>
        /// Wraps the asynchronous transaction load so the view can bind before it finishes; Result
        /// stays null until the load completes and is set only in transaction mode.
        /// </summary>
        private NotifyTaskCompletion<ListCollectionView> transactions;
        /// <summary>
        /// Callback from the owner, run by BackToSummary; a null callback is allowed.
        /// </summary>
        private readonly Action backToSummary;
        private string descriptionFilter;
        private int submissionId;
        private bool isBusy;
        private bool isInitialising;
        private bool displayNotifications;

        public VatPeriodViewModel(IEnumerable<IVatImportSummaryService> importServices,
                                  IDataRepository dataRepository,
                                  IMessagingService messagingService,
                                  IScreenNavigationService screenNavigationService,
                                  IDomainService domainService,
                                  IEventAggregator eventAggregator,
                                  IPrintingService printingService,
                                  Action backToSummary)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.domainService = domainService;
            this.screenNavigationService = screenNavigationService;
            this.eventAggregator = eventAggregator;
            this.backToSummary = backToSummary;
            this.printingService = printingService;

            // Read once, when the view model is built, for the user who is logged in at that
            // moment.
            displayNotifications = dataRepository.Settings.GetBoolSettingValue(dataRepository.Users.LoggedInUser.Id, DisplayNotificationsKey, true);

            // Sorted by Name so the importers are listed alphabetically.
            VatImportServices = importServices.OrderBy(x => x.Name);
            this.eventAggregator.Subscribe(this);
            // One wrapper per VatTransactionType value, used as the choices for the type filter.
            TransactionTypesFilters = typeof(VatTransactionType).ToList();
        }

        #region Properties
        public List<EnumWrapper> TransactionTypesFilters { get; set; }

        /// <summary>
        /// Unlike DescriptionFilter, this setter has no equality check, so every assignment re-runs
        /// GridFilter over the view; it needs Transactions.Result to be loaded.
        /// </summary>
        public EnumWrapper SelectedTransactionTypesFilter
        {
            get { return selectedTransactionTypesFilter; }
            set
            {
                selectedTransactionTypesFilter = value;
                NotifyOfPropertyChange(() => SelectedTransactionTypesFilter);
                NotifyOfPropertyChange(() => CanClearFilter);
                Transactions.Result.Refresh();
            }
        }

        /// <summary>
        /// A change re-runs GridFilter through Refresh on the view; setting the same text again
        /// does nothing.
        /// </summary>
        public string DescriptionFilter
        {
            get { return descriptionFilter; }
            set
            {
                if (descriptionFilter != value)
                {
                    descriptionFilter = value;
                    NotifyOfPropertyChange(() => DescriptionFilter);
                    NotifyOfPropertyChange(() => CanClearFilter);
                    Transactions.Result.Refresh();
                }
            }
        }

        /// <summary>
        /// Enumerates the view, so it sees only items that pass the current filter. Unlocked
        /// periods load every available transaction up to PeriodEnd, so items dated before
        /// PeriodStart can appear. It is announced only by RefreshBasicControl and by Refresh.
        /// </summary>
        public bool ContainsItemsNotInPeriod
        {
            get
            {
                return updatePeriod.DataEntryMode == PeriodDataEntryMode.Transaction
                       && Transactions.Result != null
                       && Transactions.Result.OfType<VatTransactionEntity>().Any(x => x.TransactionDate < PeriodStart);
            }
        }

        /// <summary>
        /// Whether the period is entered as transactions rather than as the nine boxes; setting it
        /// saves the period's mode and loads the period again in it.
        /// </summary>
        public bool IsTransactionMode
        {
            get => updatePeriod?.DataEntryMode == PeriodDataEntryMode.Transaction;
            // Fire-and-forget, because a property setter cannot await; ChangeDataEntryModeAsync
            // catches and shows its own errors.
            set => _ = ChangeDataEntryModeAsync(value ? PeriodDataEntryMode.Transaction : PeriodDataEntryMode.Summary);
        }

        /// <summary>
        /// Caliburn binds each Can property to the action of the same name; all edit guards derive
        /// from IsReadOnly.
        /// </summary>
        public bool CanAddTransaction => !IsReadOnly;
        public bool CanDelete => SelectedTransaction != null && !IsReadOnly;
        public bool CanView => SelectedTransaction != null;

        public VatPeriod VatPeriod { get; private set; }

        public DateTime PeriodStart { get; private set; }
        public DateTime PeriodEnd { get; private set; }
        /// <summary>
        /// None while no period has been loaded.
        /// </summary>
        public PeriodStatus PeriodStatus => updatePeriod != null ? updatePeriod.Status : PeriodStatus.None;
        public string HmrcStatus => updatePeriod?.HmrcStatus;
        public NotifyTaskCompletion<ListCollectionView> Transactions
        {
            get { return transactions; }
            private set
            {
                transactions = value;
                NotifyOfPropertyChange(() => Transactions);
            }
        }

        public VatTransactionEntity SelectedTransaction
        {
            get => selectedTransaction;
            set
            {
                selectedTransaction = value;
                NotifyOfPropertyChange(() => SelectedTransaction);
                NotifyOfPropertyChange(() => CanDelete);
                NotifyOfPropertyChange(() => CanView);
            }
        }

        /// <summary>
        /// Set from the repository during InitialiseAsync and from the domain service when the
        /// period is finalised; GotoSubmissionAsync navigates to it.
        /// </summary>
        public int SubmissionId
        {
            get { return submissionId; }
            private set
            {
                if (submissionId != value)
                {
                    submissionId = value;
                    NotifyOfPropertyChange(() => SubmissionId);
                }
            }
        }

        public bool CanFinalisePeriodAsync => !IsReadOnly;
        public bool CanImport => !IsReadOnly;
        /// <summary>
        /// True only when a period is loaded and it is locked; it stays false before
        /// InitialiseAsync.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (updatePeriod != null && updatePeriod.IsUpdatePeriodLocked)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsDataEntryReadOnly => domainService.IsDataEntryReadOnly;
        /// <summary>
        /// Shown only while the period can still be edited and the user has not dismissed the
        /// notice.
        /// </summary>
        public bool DisplayLockedMessage => !IsReadOnly && displayNotifications;

        /// <summary>
        /// Enables clearing as soon as either filter is set; an empty description counts as no
        /// filter.
        /// </summary>
        public bool CanClearFilter => SelectedTransactionTypesFilter != null || !string.IsNullOrEmpty(DescriptionFilter);

        /// <summary>
        /// Each box setter ignores writes while no VatPeriod is loaded or the value is unchanged.
        /// An accepted write recalculates and announces only Box3 and Box5, not the box itself,
        /// which is why Import calls Refresh afterwards.
        /// </summary>
        public decimal Box1
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.VatDueSales;
            set
            {
                if (VatPeriod != null && VatPeriod.VatDueSales != value)
                {
                    VatPeriod.VatDueSales = value;
                    RecalculateVATSummary();
                }
            }
        }

        public decimal Box2
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.VatDueAcquisitions;
            set
            {
                if (VatPeriod != null && VatPeriod.VatDueAcquisitions != value)
                {
                    VatPeriod.VatDueAcquisitions = value;
                    RecalculateVATSummary();
                }
            }
        }

        /// <summary>
        /// Derived by VatPeriod.CalculateSummary, so it has no setter; it reads zero before a
        /// period is loaded.
        /// </summary>
        public decimal Box3 => VatPeriod == null ? decimal.Zero : VatPeriod.TotalVatDue;

        public decimal Box4
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.VatReclaimedCurrPeriod;
            set
            {
                if (VatPeriod != null && VatPeriod.VatReclaimedCurrPeriod != value)
                {
                    VatPeriod.VatReclaimedCurrPeriod = value;
                    RecalculateVATSummary();
                }
            }
        }

        /// <summary>
        /// Derived total that is saved as the period liability by UpdateTransactionDetailsAsync and
        /// UpdateVatSummaryAsync.
        /// </summary>
        public decimal Box5 => VatPeriod == null ? decimal.Zero : VatPeriod.NetVatDue;

        public decimal Box6
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.TotalValueSalesExVAT;
            set
            {
                if (VatPeriod != null && VatPeriod.TotalValueSalesExVAT != value)
                {
                    VatPeriod.TotalValueSalesExVAT = value;
                    RecalculateVATSummary();
                }
            }
        }

        public decimal Box7
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.TotalValuePurchasesExVAT;
            set
            {
                if (VatPeriod != null && VatPeriod.TotalValuePurchasesExVAT != value)
                {
                    VatPeriod.TotalValuePurchasesExVAT = value;
                    RecalculateVATSummary();
                }
            }
        }

        public decimal Box8
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.TotalValueGoodsSuppliedExVAT;
            set
            {
                if (VatPeriod != null && VatPeriod.TotalValueGoodsSuppliedExVAT != value)
                {
                    VatPeriod.TotalValueGoodsSuppliedExVAT = value;
                    RecalculateVATSummary();
                }
            }
        }

        public decimal Box9
        {
            get => VatPeriod == null ? decimal.Zero : VatPeriod.TotalAcquisitionsExVAT;
            set
            {
                if (VatPeriod != null && VatPeriod.TotalAcquisitionsExVAT != value)
                {
                    VatPeriod.TotalAcquisitionsExVAT = value;
                    RecalculateVATSummary();
                }
            }
        }

        /// <summary>
        /// Held true while a submission is sent and during the wait before navigating to it.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    NotifyOfPropertyChange(() => IsBusy);
                }
            }
        }
        /// <summary>
        /// True for the whole of InitialiseAsync, including a call for the same period that loads
        /// nothing.
        /// </summary>
        public bool IsInitialising
        {
            get => isInitialising;
            set
            {
                if (isInitialising != value)
                {
                    isInitialising = value;
                    NotifyOfPropertyChange(() => IsInitialising);
                }
            }
        }

        public IEnumerable<IVatImportSummaryService> VatImportServices { get; }
        #endregion

        #region Overrides 
        /// <summary>
        /// Saves summary-mode figures whenever the screen is deactivated, whether or not it is
        /// closing; in transaction mode it saves nothing.
        /// </summary>
        protected override async void OnDeactivate(bool close)
        {
            if (VatPeriod != null && VatPeriod.IsUsingSummaryPeriod)
            {
                await UpdateVatSummaryAsync();
            }
        }
        #endregion

        #region Public Methods  
        /// <summary>
        /// Reloads only when the period Id differs from the current one, so calling again with the
        /// same period changes nothing but IsInitialising. A null argument fails inside the try and
        /// is shown through DisplayException.
        /// </summary>
        public async Task InitialiseAsync(VatUpdatePeriodEntity updatePeriod)
        {
            try
            {
                IsInitialising = true;

                if (this.updatePeriod == null || this.updatePeriod.Id != updatePeriod.Id)
                {
                    this.updatePeriod = updatePeriod;
                    PeriodStart = updatePeriod.PeriodStart;
                    PeriodEnd = updatePeriod.PeriodEnd;
                    // Cleared before the HMRC check so that, while loading, the boxes read zero
                    // instead of the previous period's figures.
                    VatPeriod = null;
                    await domainService.CheckHMRCForVatReturnDetailsAsync(updatePeriod);

                    // Announces the new period's status and guards before its data has arrived.
                    RefreshBasicControl();

                    if (this.updatePeriod.DataEntryMode == PeriodDataEntryMode.Transaction)
                    {
                        // Assigned before awaiting so the view can bind to the pending load
                        // straight away.
                        Transactions = new NotifyTaskCompletion<ListCollectionView>(GetTransactionData());

                        // The continuation builds the VatPeriod from SourceCollection, the whole
                        // loaded list, not the filtered view. A faulted load leaves VatPeriod null
                        // and does not throw here. Unwrap makes the await wait for the async
                        // lambda itself.
                        await Transactions.Task.ContinueWith<Task>(async task =>
                        {
                            if (!task.IsFaulted)
                            {
                                VatPeriod = new VatPeriod();
                                await VatPeriod.Initalise(updatePeriod.HmrcPeriodId, task.Result.SourceCollection.OfType<VatTransactionEntity>());
                            }
                        }).Unwrap();
                    }
                    else
                    {
                        var hmrcPeriodId = updatePeriod.HmrcPeriodId;
                        // Summary mode reads the stored box values for this period instead of
                        // totalling transactions.
                        var summary = await dataRepository.VAT.GetVatSummaryAsync(this.updatePeriod.Id);
                        VatPeriod = new VatPeriod(hmrcPeriodId, summary);
                    }

                    // Screen.Refresh announces every property, which covers the boxes that now
                    // read from the new VatPeriod.
                    Refresh();
                    // The last argument is true only when the period has been accepted.
                    SubmissionId = await dataRepository.Submissions.GetSubmissionIdAsync(updatePeriod.Id, SubmissionType.VatPeriod, updatePeriod.Status == PeriodStatus.Accepted);

                    await SetUserRecentListAsync();
                }
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
            finally
            {
                IsInitialising = false;
            }
        }

        /// <summary>
        /// The mode is written on the entity before saving so the InitialiseAsync call below takes
        /// the branch for the new mode. A null current period throws here and is shown by the
        /// catch.
        /// </summary>
        private async Task ChangeDataEntryModeAsync(PeriodDataEntryMode dataEntryMode)
        {
            try
            {
                var period = updatePeriod;
                period.DataEntryMode = dataEntryMode;
                await dataRepository.VAT.UpdateVatPeriodDataEntryModeAsync(period.Id, dataEntryMode);
                // InitialiseAsync loads only a period other than the current one.
                updatePeriod = null;
                await InitialiseAsync(period);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        /// <summary>
        /// Requires a loaded VatPeriod; the client is looked up by the repository's current client
        /// id, not by the period's ClientId.
        /// </summary>
        public async Task PrintSummary()
        {
            printingService.PrintVATSummaryReport(await dataRepository.Clients.GetBusinessClientAsync(dataRepository.CurrentClientId),
                                                  VatPeriod.GetModel(-1), PeriodStart, PeriodEnd);
        }

        public void AddTransaction()
        {
            // Opens the dialog with a null transaction and false as the last argument; View passes
            // the selected transaction and a value that depends on PeriodStatus.
            messagingService.DisplayDialog(new VatTransactionViewModel(dataRepository, updatePeriod.ClientId, PeriodStart, PeriodEnd, this, null, false));
        }

        public void View()
        {
            if (SelectedTransaction != null)
            {
                // The last argument is true whenever the period has any status other than None.
                messagingService.DisplayDialog(new VatTransactionViewModel(dataRepository, updatePeriod.ClientId, PeriodStart, PeriodEnd, this, SelectedTransaction, PeriodStatus != PeriodStatus.None));
            }
        }

        public async Task Delete()
        {
            // Copied to a local so the same entity is deleted and then removed, even if the
            // selection changes during the awaits.
            var entity = SelectedTransaction;
            if (entity != null && messagingService.ShowMessage("Are you sure you wish to delete this transaction?", DialogType.Question) == DialogResponse.Yes)
            {
                await dataRepository.VAT.DeleteTransactionAsync(entity);
                await UpdateTransactionDetailsAsync(entity, DBAction.Deleted);
            }
        }

        /// <summary>
        /// Keeps four things in step for one changed transaction: the view, the VatPeriod totals,
        /// the stored liability and subscribers to the status event. It needs transaction mode,
        /// because both Transactions.Result and VatPeriod are used without null checks.
        /// </summary>
        public async Task UpdateTransactionDetailsAsync(VatTransactionEntity entity, DBAction action)
        {
            VatTransactionEntity selectedItem = entity;

            if (action == DBAction.Deleted)
            {
                Transactions.Result.Remove(entity);
                await VatPeriod.RemoveTransaction(entity);
                // A deleted item cannot stay selected, so the selection is cleared.
                selectedItem = null;
            }
            else
            {
                // Matched by Id because the saved entity may be a different instance from the one
                // in the list. The lookup works only when the source collection is a
                // List<VatTransactionEntity>; otherwise existing is null.
                var existing = (Transactions.Result.SourceCollection as List<VatTransactionEntity>)?.FirstOrDefault(x => x.Id == entity.Id);

                if (existing != null)
                {
                    Transactions.Result.Remove(existing);
                    await VatPeriod.RemoveTransaction(existing);
                }

                // AddNewItem followed by CommitNew is how a ListCollectionView adds an item to its
                // source and to the view.
                Transactions.Result.AddNewItem(entity);
                await VatPeriod.AddTransaction(entity);

                Transactions.Result.CommitNew();
            }

            NotifyOfPropertyChange(() => VatPeriod);
            Transactions.Result.Refresh();

            SelectedTransaction = selectedItem;

            // Saves NetVatDue as the period liability after every change, so stored totals follow
            // the edited list.
            await dataRepository.VAT.UpdatePeriodLiabilityAsync(updatePeriod.Id, VatPeriod.NetVatDue);

            await eventAggregator.PublishOnUIThreadAsync(new UpdatePeriodStatusChangedEvent(ModuleType.VAT, updatePeriod.Id, VatPeriod.NetVatDue, updatePeriod.Status));
        }

        public async Task FinalisePeriodAsync()
        {
            if (VatPeriod != null)
            {
                // Saves summary-mode figures first, so the values finalised match the values on
                // screen; in transaction mode this does nothing.
                await UpdateVatSummaryAsync();

                if (VatPeriod.Validate().Any())
                {
                    messagingService.ShowMessage("Unable to finalise VAT period as it contains 1 or more validation errors.", DialogType.Error);
                }
                else
                {
                    bool submissionAttempted = false;
                    try
                    {
                        var response = messagingService.ShowFinalisePeriodDialog(false);

                        // Cancel leaves the period untouched; any other answer finalises it before
                        // submitting or deferring.
                        if (response != DialogResponse.Cancel)
                        {
                            SubmissionId = await domainService.FinaliseVatPeriodAsync(updatePeriod);

                            // A deferred submission stays on this screen; any other answer sends
                            // the submission at once and then opens its view.
                            if (response == DialogResponse.DeferSubmission)
                            {
                                Refresh();

                                messagingService.ShowMessage("VAT period has successfully been finalised", DialogType.Message);

                                await eventAggregator.PublishOnUIThreadAsync(new UpdatePeriodStatusChangedEvent(ModuleType.VAT, updatePeriod.Id, VatPeriod.NetVatDue, updatePeriod.Status));

                                Refresh();
                            }
                            else
                            {
                                IsBusy = true;

                                var start = DateTime.Now;
                                var submission = await dataRepository.Submissions.GetSubmissionAsync(SubmissionId);

                                if (submission == null)
                                {
                                    // Thrown before submissionAttempted is set, so the catch shows
                                    // only the error and does not navigate.
                                    throw new InvalidOperationException("Failed to retrieve submission details.");
                                }

                                // From here on a failure still takes the user to the submission
                                // screen, where its outcome can be seen.
                                submissionAttempted = true;
                                await domainService.SubmitPendingSubmissionsAsync(new List<SubmissionEntity> { submission });

                                var end = DateTime.Now;
                                // Pads the busy state. For example, a submit taking 350 ms gives
                                // remaining 650, and the code waits 650 ms more before navigating.
                                var remaining = 1000 - (end - start).Milliseconds;

                                if (remaining > 0)
                                {
                                    await System.Threading.Tasks.Task.Delay(remaining);
                                }

                                await DisplaySubmissionViewAsync(SubmissionId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        messagingService.DisplayException(ex);

                        if (submissionAttempted)
                        {
                            await DisplaySubmissionViewAsync(SubmissionId);
                        }
                    }
                    finally
                    {
                        // Runs on every path, including Cancel, where IsBusy was never set.
                        IsBusy = false;
                    }
                }
            }
        }

        public void BackToSummary()
        {
            // InitialiseAsync never resets the filters, so clearing them here is what empties them
            // for the next period.
            ClearFilter();
            backToSummary?.Invoke();
        }

        public async Task GotoSubmissionAsync()
        {
            await DisplaySubmissionViewAsync(SubmissionId);
        }

        /// <summary>
        /// Writes the backing fields instead of calling the setters, because those setters refresh
        /// Transactions.Result without a null check. This way a single null-safe refresh also works
        /// in summary mode.
        /// </summary>
        public void ClearFilter()
        {
            descriptionFilter = string.Empty;
            selectedTransactionTypesFilter = null;

            NotifyOfPropertyChange(() => DescriptionFilter);
            NotifyOfPropertyChange(() => SelectedTransactionTypesFilter);
            NotifyOfPropertyChange(() => CanClearFilter);

            Transactions?.Result?.Refresh();
        }

        public void DisplayTransaction()
        {
            View();
        }

        /// <summary>
        /// Throws when no importer is given or no period is loaded; a null summary from the
        /// importer leaves the boxes unchanged. Imported values are not saved here but by
        /// UpdateVatSummaryAsync. Box3 and Box5 are not imported, because the box setters
        /// recalculate them.
        /// </summary>
        public void Import(IVatImportSummaryService importService)
        {
            if (importService != null && updatePeriod != null)
            {
                var summary = importService.Import(updatePeriod.Id);

                if (summary != null)
                {
                    Box1 = summary.VatDueSales;
                    Box2 = summary.VatDueAcquisitions;
                    Box4 = summary.VatReclaimedCurrPeriod;
                    Box6 = summary.TotalValueSalesExVAT;
                    Box7 = summary.TotalValuePurchasesExVAT;
                    Box8 = summary.TotalValueGoodsSuppliedExVAT;
                    Box9 = summary.TotalAcquisitionsExVAT;

                    // Needed because the box setters announce only Box3 and Box5, not the boxes
                    // that were assigned.
                    Refresh();
                }
            }
            else
            {
                throw new InvalidOperationException("The required importer implementation could not be found");
            }
        }

        public async Task DismissNotificationAsync()
        {
            var dialogResponse = messagingService.ShowMessage("Are you sure you wish to permanently dismiss this notification?", DialogType.Question);

            if (dialogResponse == DialogResponse.Yes)
            {
                // Stored as bool.FalseString, "False", under the logged-in user's id, so the
                // notice stays hidden in later sessions.
                await dataRepository.Settings.SaveSettingAsync(dataRepository.Users.LoggedInUser.Id, DisplayNotificationsKey, bool.FalseString);
                displayNotifications = false;
                NotifyOfPropertyChange(() => DisplayLockedMessage);
            }
        }
        #endregion

        #region Private Methods 
        private async Task SetUserRecentListAsync()
        {
            // The description uses ToShortDateString, so its date format follows the current
            // culture.
            var recent = new UserRecentEntity
            {
                ClientId = updatePeriod.ClientId,
                Description = "VAT Period : " + updatePeriod.PeriodStart.ToShortDateString() + " - " + updatePeriod.PeriodEnd.ToShortDateString(),
                ModuleType = ModuleType.VAT,
                RelatedEntityId = updatePeriod.Id,
                SubmissionType = SubmissionType.VatPeriod,
                LastAccessed = DateTime.Now
            };

            await dataRepository.Users.SaveUserRecentAsync(recent);

            var client = await dataRepository.Clients.GetBusinessClientAsync(recent.ClientId);

            // The recent item is saved even when no client is found; only the event, which needs
            // the client's display name, is skipped.
            if (client != null)
            {
                await eventAggregator.PublishOnUIThreadAsync(new UserRecentListChangedEvent(new UserRecentItem
                {
                    ClientName = client.DisplayName,
                    ClientId = recent.ClientId,
                    Description = recent.Description,
                    LastAccessed = recent.LastAccessed,
                    ModuleType = recent.ModuleType,
                    RelatedEntityId = recent.RelatedEntityId,
                    SubmissionType = recent.SubmissionType
                }));
            }
        }

        /// <summary>
        /// Locked periods show only the transactions already attached to the period. Open periods
        /// show every transaction available to the client up to PeriodEnd, which is how
        /// ContainsItemsNotInPeriod can become true.
        /// </summary>
        private async Task<ListCollectionView> GetTransactionData()
        {
            ListCollectionView result;

            if (updatePeriod.IsUpdatePeriodLocked)
            {
                result = CollectionViewSource.GetDefaultView(await dataRepository.VAT.GetVatTransactionByUpdatePeriodIdAsync(updatePeriod.Id)) as ListCollectionView;
            }
            else
            {
                result = CollectionViewSource.GetDefaultView(await dataRepository.VAT.GetAllAvailableVatTransactionAsync(updatePeriod.ClientId, PeriodEnd)) as ListCollectionView;
            }

            // The view calls GridFilter for each item on every Refresh.
            result.Filter = GridFilter;

            return result;
        }

        /// <summary>
        /// Both filters must match when both are set. Matching on the description ignores case, so
        /// the filter "Fuel" keeps a transaction described "Diesel fuel". Objects that are not
        /// transactions always pass.
        /// </summary>
        private bool GridFilter(object obj)
        {
            if (obj is VatTransactionEntity transaction)
            {
                if (SelectedTransactionTypesFilter != null && !string.IsNullOrEmpty(DescriptionFilter))
                {
                    return transaction.Description.ToLower().Contains(DescriptionFilter.ToLower())
                           && transaction.TransactionType == (VatTransactionType)SelectedTransactionTypesFilter.Enum;
                }
                else if (!string.IsNullOrEmpty(DescriptionFilter))
                {
                    return transaction.Description.ToLower().Contains(DescriptionFilter.ToLower());
                }
                else if (SelectedTransactionTypesFilter != null)
                {
                    return transaction.TransactionType == (VatTransactionType)SelectedTransactionTypesFilter.Enum;
                }
            }

            return true;
        }

        /// <summary>
        /// Announces only the properties that depend on updatePeriod and VatPeriod, for the moment
        /// after a new period is assigned and before its data is loaded.
        /// </summary>
        private void RefreshBasicControl()
        {
            NotifyOfPropertyChange(() => VatPeriod);
            NotifyOfPropertyChange(() => ContainsItemsNotInPeriod);
            NotifyOfPropertyChange(() => CanAddTransaction);
            NotifyOfPropertyChange(() => CanDelete);
            NotifyOfPropertyChange(() => CanView);
            NotifyOfPropertyChange(() => CanClearFilter);
            NotifyOfPropertyChange(() => CanFinalisePeriodAsync);
            NotifyOfPropertyChange(() => IsReadOnly);
            NotifyOfPropertyChange(() => PeriodStatus);
        }

        private async Task DisplaySubmissionViewAsync(int id)
        {
            await screenNavigationService.NavigateToViewAsync(ModuleType.Submission, id);
        }

        /// <summary>
        /// Does nothing until a VatPeriod is loaded; only the two derived boxes need announcing,
        /// since the edited box already holds its new value.
        /// </summary>
        private void RecalculateVATSummary()
        {
            if (VatPeriod != null)
            {
                VatPeriod.CalculateSummary();
                NotifyOfPropertyChange(() => Box3);
                NotifyOfPropertyChange(() => Box5);
            }
        }

        /// <summary>
        /// Applies only in summary mode: it saves the boxes, then the liability, then tells other
        /// screens about the new total.
        /// </summary>
        private async Task UpdateVatSummaryAsync()
        {
            if (VatPeriod != null && VatPeriod.IsUsingSummaryPeriod)
            {
                await dataRepository.VAT.UpdateVatSummaryAsync(VatPeriod.GetModel(updatePeriod.Id));

                await dataRepository.VAT.UpdatePeriodLiabilityAsync(updatePeriod.Id, VatPeriod.NetVatDue);

                await eventAggregator.PublishOnUIThreadAsync(new UpdatePeriodStatusChangedEvent(ModuleType.VAT, updatePeriod.Id, VatPeriod.NetVatDue, updatePeriod.Status));
            }
        }
        #endregion

        #region IHandle Methods
        /// <summary>
        /// Acts only on VAT events for the period shown here and only when the event carries a
        /// status; other events and events with no status are ignored.
        /// </summary>
        public void Handle(UpdatePeriodStatusChangedEvent message)
        {
            if (message != null
                && this.updatePeriod != null
                && message.ModuleType == ModuleType.VAT
                && this.updatePeriod.Id == message.Id)
            {
                if (message.PeriodStatus.HasValue)
                {
                    this.updatePeriod.Status = message.PeriodStatus.Value;
                    // A full Refresh is used because the status change affects IsReadOnly and
                    // every guard that derives from it.
                    this.Refresh();
                }
            }
        }
        #endregion
    }
}
