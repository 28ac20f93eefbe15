/*
 * Backs a WPF screen listing one client's VAT update periods in a date-filtered collection view.
 * InitialiseAsync sets the client and a default date range, starts the load, and then hands off to
 * SyncWithHmrcAsync on the UI dispatcher. SyncWithHmrcAsync, ManualSyncWithHmrcAsync and
 * DeleteSelectedPeriod each end by replacing UpdatePeriods with a fresh load, so bound views
 * rebind to a new collection. Between reloads, status events from the shared event aggregator
 * patch loaded rows in place. The clientId stored by InitialiseAsync is used by every later
 * reload, sync and delete.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Model;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace SolneTra.VAT.ViewModels
{
    internal class VatSummaryViewModel : Screen, IHandle<UpdatePeriodStatusChangedEvent>
    {
        private readonly IDataRepository dataRepository;
        private readonly IDomainService domainService;
        private readonly IMessagingService messagingService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Callback supplied by the owner; ViewPeriodDetailsAsync invokes it only when a period is
        /// selected.
        /// </summary>
        private readonly Func<Task> displayPeriodDetails;
        /// <summary>
        /// Replaced with a new instance on every reload rather than updated, so anything holding
        /// the old instance keeps the old view.
        /// </summary>
        private NotifyTaskCompletion<ICollectionView> updatePeriods;
        private bool isSynchronising;
        private VatUpdatePeriodEntity selectedUpdatePeriod;
        private int clientId;
        private DateTime filterFrom;
        private DateTime filterTo;

        public VatSummaryViewModel(IDataRepository dataRepository, IMessagingService messagingService, 
            IDomainService domainService, IEventAggregator eventAggregator, Func<Task> displayPeriodDetails)
        {
            this.dataRepository = dataRepository;
            this.displayPeriodDetails = displayPeriodDetails;
            this.domainService = domainService;
            this.messagingService = messagingService;
            this.eventAggregator = eventAggregator;
           
            // Subscribing here is what routes UpdatePeriodStatusChangedEvent messages to Handle.
            this.eventAggregator.Subscribe(this);
        }

        public async Task InitialiseAsync(int clientId, bool skipOptionalInitialisation)
        {
            this.clientId = clientId;
            this.SelectedUpdatePeriod = null;
            // FilterFrom is set before FilterTo. On the first call filterTo still holds its
            // default, so setting FilterFrom pulls it up to the same date, and the next line then
            // sets it to today. With a setting of 12, the range runs from twelve months ago to
            // today.
            this.FilterFrom = DateTime.Now.Date.AddMonths(this.dataRepository.Settings.UserSettings.FilterRangeVATPeriods * -1);
            this.FilterTo = DateTime.Now.Date;
            this.UpdatePeriods = new NotifyTaskCompletion<ICollectionView>(this.GetUpdatePeriodData(clientId));
            // The continuation runs whether or not the load faulted, and SyncWithHmrcAsync checks
            // that itself. Dispatcher.Invoke brings it back to the UI thread because it shows a
            // dialog and sets bound properties. Awaiting ContinueWith waits only until the Task
            // returned by SyncWithHmrcAsync has been handed back, not until that task finishes.
            await this.UpdatePeriods.Task.ContinueWith(task => 
            { 
                return Application.Current.Dispatcher.Invoke<Task>(() =>
                {
                    return this.SyncWithHmrcAsync(task);
                });
            });
        }

        private async Task<ICollectionView> GetUpdatePeriodData(int clientId)
        {
            // Uses the default view of the loaded collection, so the filter set here applies to
            // any view bound to that same collection.
            ICollectionView cv = CollectionViewSource.GetDefaultView(await this.dataRepository.VAT.GetUpdatePeriodsAsync(clientId));
            cv.Filter = this.GridFilter;
            return cv;
        }

        /// <summary>
        /// Keeps a row when its start date or its end date falls within FilterFrom to FilterTo,
        /// both inclusive; objects that are not VatUpdatePeriodEntity always pass. With a range of
        /// 1 Jan to 31 Mar, a period from 1 Dec to 28 Feb is kept because of its end date. A period
        /// from 1 Dec to 30 Apr is hidden, because neither date lies inside the range.
        /// </summary>
        public bool GridFilter(object obj)
        {
            VatUpdatePeriodEntity x = obj as VatUpdatePeriodEntity;
            if (x == null || (((x.PeriodStart.Date >= this.FilterFrom) && (x.PeriodStart.Date <= this.FilterTo)) || 
                ((x.PeriodEnd.Date >= this.FilterFrom) && (x.PeriodEnd.Date <= this.FilterTo))))
            {
                return true;
            }

            return false;
        }

        public NotifyTaskCompletion<ICollectionView> UpdatePeriods
        {
            get { return this.updatePeriods; }
            private set
            {
                this.updatePeriods = value;
                this.NotifyOfPropertyChange(() => this.UpdatePeriods);
            }
        }

        public VatUpdatePeriodEntity SelectedUpdatePeriod
        {
            get { return this.selectedUpdatePeriod; }
            set
            {
                this.selectedUpdatePeriod = value;
                this.NotifyOfPropertyChange(() => this.SelectedUpdatePeriod);
            }
        }

        /// <summary>
        /// Waits for the current load to finish before searching by Id. When the load faulted or
        /// the Id is not found, the previous selection stays, so true means that some period is
        /// selected, not necessarily this one. Any exception, including UpdatePeriods being null,
        /// gives false.
        /// </summary>
        public async Task<bool> SetSelectedUpdatePeriodAsync(int id)
        {
            try
            {
                await this.UpdatePeriods.Task.ContinueWith(task => {
                    if (!task.IsFaulted)
                    {
                        var itemToSelect = this.UpdatePeriods.Result.SourceCollection.Cast<VatUpdatePeriodEntity>().FirstOrDefault(x => x.Id == id);
                        if (itemToSelect != null)
                        {
                            this.SelectedUpdatePeriod = itemToSelect;
                        }
                    }
                });

                return this.SelectedUpdatePeriod != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Non-waiting variant: if the load is missing, still running or faulted, no search is made
        /// and the result reflects only the existing selection.
        /// </summary>
        public bool SetSelectedUpdatePeriod(int id)
        {
            try
            {
                if (this.UpdatePeriods != null && this.UpdatePeriods.IsCompleted && !this.UpdatePeriods.Task.IsFaulted)
                {
                    var itemToSelect = this.UpdatePeriods.Result.SourceCollection.Cast<VatUpdatePeriodEntity>().FirstOrDefault(x => x.Id == id);
                    if (itemToSelect != null)
                    {
                        this.SelectedUpdatePeriod = itemToSelect;
                    }
                }

                return this.SelectedUpdatePeriod != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Change notification is raised only when the value actually changes.
        /// </summary>
        public bool IsSynchronising
        {
            get { return this.isSynchronising; }
            set
            {
                if (this.isSynchronising != value)
                {
                    this.isSynchronising = value;
                    this.NotifyOfPropertyChange(() => this.IsSynchronising);
                }
            }
        }

        /// <summary>
        /// Setting From past To moves To up to match and notifies FilterTo; the view is refreshed
        /// either way.
        /// </summary>
        public DateTime FilterFrom
        {
            get { return this.filterFrom; }
            set
            {
                this.filterFrom = value;
                if (this.filterFrom > this.filterTo)
                {
                    this.filterTo = this.filterFrom;
                    this.NotifyOfPropertyChange(() => this.FilterTo);
                }
                this.UpdatePeriods?.Result?.Refresh();

                this.NotifyOfPropertyChange("FilterFrom");
            }
        }

        /// <summary>
        /// Setting To before From moves From down to match, and, as with FilterFrom, the view is
        /// refreshed either way.
        /// </summary>
        public DateTime FilterTo
        {
            get { return this.filterTo; }
            set
            {
                this.filterTo = value;
                if (this.filterTo < this.filterFrom)
                {
                    this.filterFrom = this.filterTo;
                    this.NotifyOfPropertyChange(() => this.FilterFrom);
                }
                this.UpdatePeriods?.Result?.Refresh();
                this.NotifyOfPropertyChange("FilterTo");
            }
        }

        public async Task ViewPeriodDetailsAsync()
        {
            if (this.selectedUpdatePeriod != null)
            {
                await this.displayPeriodDetails?.Invoke();
            }
        }

        public async Task DeleteSelectedPeriod()
        {
            try
            {
                if (this.SelectedUpdatePeriod != null)
                {
                    // Nothing is deleted unless the user answers Yes.
                    var result = this.messagingService.ShowMessage($"Are you sure you wish to delete the VAT details for update period '{this.SelectedUpdatePeriod.PeriodStart.ToShortDateString()} to {this.SelectedUpdatePeriod.PeriodEnd.ToShortDateString()}'",
                            DialogType.Question, "Confirm VAT period delete");
                    if (result == DialogResponse.Yes)
                    {
                        await this.dataRepository.VAT.DeleteUpdatePeriodAsync(this.SelectedUpdatePeriod);
                        // The list is reloaded from the repository instead of removing the row,
                        // and the selection is cleared because it refers to the deleted entity.
                        this.UpdatePeriods = new NotifyTaskCompletion<ICollectionView>(this.GetUpdatePeriodData(this.clientId));
                        this.SelectedUpdatePeriod = null;
                        await this.eventAggregator.PublishOnUIThreadAsync(new UserRecentListChangedEvent(null));
                    }
                }
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
        }

        /// <summary>
        /// Takes the load task so a faulted load skips the emptiness check. Because of
        /// short-circuiting, UpdatePeriods.Result is read only when the load succeeded, and the
        /// prompt appears only when it returned no periods. A Yes runs the obligation check with
        /// all three flags true. Any other path re-reads the stored periods and passes false, false
        /// and whether any exist.
        /// </summary>
        public async Task SyncWithHmrcAsync(Task task)
        {
            try
            {
                this.IsSynchronising = true;
                DateTime start;
                DateTime end;
                if (!task.IsFaulted && !this.UpdatePeriods.Result.SourceCollection.Cast<VatUpdatePeriodEntity>().Any() &&
                    this.messagingService.ShowMessage("Do you wish to retrieve VAT periods from HMRC?"
                        , DialogType.Question, null) == DialogResponse.Yes)
                {
                    start = DateTime.Now;
                    await this.domainService.CheckObligationPeriodsAsync(this.clientId, true, true, true);
                    end = DateTime.Now;
                }
                else
                {
                    start = DateTime.Now;
                    var periods = await this.dataRepository.VAT.GetUpdatePeriodsAsync(this.clientId);
                    await this.domainService.CheckObligationPeriodsAsync(this.clientId, false, false, periods.Any());
                    end = DateTime.Now;
                }
                // Pads the call to at least about one second so IsSynchronising stays true that
                // long. For example, a 300 ms check gives a 700 ms delay, while a 1200 ms check
                // gives -200 and no delay.
                int sleepTime = 1000 - (int)(end - start).TotalMilliseconds;
                if (sleepTime > 0)
                {
                    await Task.Delay(sleepTime);
                }
                // Reloads whichever branch ran, so periods fetched during the check appear in the
                // list.
                this.UpdatePeriods = new NotifyTaskCompletion<ICollectionView>(this.GetUpdatePeriodData(this.clientId));
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
            finally
            {
                // Runs on success and on error alike, so the synchronising flag never stays set.
                this.IsSynchronising = false;
            }
        }

        /// <summary>
        /// Always performs the full check with all flags true and no prompt, then applies the same
        /// one-second padding and reload as SyncWithHmrcAsync.
        /// </summary>
        public async Task ManualSyncWithHmrcAsync()
        {
            try
            {
                this.IsSynchronising = true;
                var start = DateTime.Now;
                await this.domainService.CheckObligationPeriodsAsync(this.clientId, true, true, true);
                var end = DateTime.Now;
                int sleepTime = 1000 - (int)(end - start).TotalMilliseconds;
                if (sleepTime > 0)
                {
                    await Task.Delay(sleepTime);
                }
                this.UpdatePeriods = new NotifyTaskCompletion<ICollectionView>(this.GetUpdatePeriodData(this.clientId));
            }
            catch (Exception ex)
            {
                this.messagingService.DisplayException(ex);
            }
            finally
            {
                this.IsSynchronising = false;
            }
        }

        /// <summary>
        /// Patches the matching loaded row in place and refreshes the view. Only fields present in
        /// the message are applied; a null or empty status leaves the stored value. Before a period
        /// load has completed there is no row to patch, and the load reads the stored values.
        /// </summary>
        public void Handle(UpdatePeriodStatusChangedEvent message)
        {
            // The aggregator is shared, so messages for other module types are ignored here.
            if (message != null && message.ModuleType == ModuleType.VAT)
            {
                var item = this.updatePeriods?.Result?.SourceCollection.Cast<VatUpdatePeriodEntity>().FirstOrDefault(x => x.Id == message.Id);
                if (item != null)
                {
                    if (message.Liability.HasValue)
                    {
                        item.Liability = message.Liability.Value;
                    }

                    if (message.PeriodStatus.HasValue)
                    {
                        item.Status = message.PeriodStatus.Value;
                    }

                    if (message.Recieved.HasValue)
                    {
                        item.ReceivedDate = message.Recieved.Value;
                    }

                    if (!string.IsNullOrEmpty(message.HmrcStatus))
                    {
                        item.HmrcStatus = message.HmrcStatus;
                    }

                    // Refresh also re-applies GridFilter; the patched fields are not dates, so the
                    // row's visibility stays as it was.
                    this.updatePeriods.Result.Refresh();
                }
            }
        }
    }
}
