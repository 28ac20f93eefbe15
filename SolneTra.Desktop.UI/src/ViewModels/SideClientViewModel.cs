/*
 * Shows the user's recently accessed client items in a side panel, grouped by how long ago each
 * was accessed, and offers commands to create business or individual clients. RefreshList loads
 * the recent list from the repository once and caches it in recentItems. Later calls and
 * UserRecentListChangedEvent messages regroup that cached list through SetItemsIntoGroup, which
 * rebuilds every bucket property and calls Refresh so the view rebinds. New clients are created
 * through modal dialogs and passed to MainClientViewModel. Choosing a recent item navigates to a
 * read-only client summary and then publishes a ChangeClientViewEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels
{
    [Export(typeof(SideClientViewModel))]
    class SideClientViewModel : Screen, IHandle<UserRecentListChangedEvent>
    {
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly MainClientViewModel mainClientViewModel;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IPermissionService permissionService;
        /// <summary>
        /// Stays null until the first load finishes, and Handle ignores events while it is null. It
        /// is written both by the background task in RefreshList and by Handle.
        /// </summary>
        private List<UserRecentItem> recentItems;

        [ImportingConstructor]
        public SideClientViewModel(IMessagingService messagingService,
                                     IDataRepository dataRepository,
                                    IEventAggregator eventAggregator,
                                    IScreenNavigationService screenNavigationService,
                                    MainClientViewModel mainClientViewModel,
                                    IPermissionService permissionService)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.mainClientViewModel = mainClientViewModel;
            this.screenNavigationService = screenNavigationService;
            this.eventAggregator = eventAggregator;
            this.permissionService = permissionService;

            // This subscription is what routes UserRecentListChangedEvent messages to Handle.
            eventAggregator.Subscribe(this);
        }

        public async Task AddBusinessClientAsync(BusinessType type)
        {
            // ShowCreateClientTip is an auto-property with no change notification of its own, so
            // it is raised here by hand. Nothing in this class sets it back to false.
            ShowCreateClientTip = true;
            NotifyOfPropertyChange(() => ShowCreateClientTip);
            var viewModel = new BusinessClientViewModel(dataRepository, messagingService,eventAggregator);
            viewModel.Initialise(type, true);
            var result = messagingService.DisplayDialog(viewModel, false);
            // DisplayDialog returns a nullable bool, and only an explicit true adds the new
            // client. A null or false result discards the dialog's view model.
            if (result != null && result.Value)
            {
               await mainClientViewModel.AddToClientListAsync(viewModel.GetModel(), true);
            }
        }

        public async Task AddIndividualClientAsync()
        {
            ShowCreateClientTip = true;
            NotifyOfPropertyChange(() => ShowCreateClientTip);
            var viewModel = new IndividualClientViewModel(dataRepository, messagingService);
            viewModel.Initialise(null);
            var result = messagingService.DisplayDialog(viewModel, false);
            if (result != null && result.Value)
            {
               await mainClientViewModel.AddToClientListAsync(viewModel.GetModel(), true);
            }
        }

        /// <summary>
        /// This reads the setting on every get. The view only sees a changed value when a
        /// notification fires, for example from the Refresh in SetItemsIntoGroup.
        /// </summary>
        public bool DisplayAddIndividualClient { get { return dataRepository.Settings.DoIndividuals; } }

        public bool CanCreateClient => permissionService.HasPermission(SolneTraPermission.CanCreateClient);

        /// <summary>
        /// Each bucket list is rebuilt by SetItemsIntoGroup, and an item appears in at most one
        /// bucket. The lists are null until the first grouping.
        /// </summary>
        public List<RecentItemViewModel> TodayItems { get; private set; }

        public List<RecentItemViewModel> YesterdayItems { get; private set; }

        public List<RecentItemViewModel> ThisWeekItems { get; private set; }

        public List<RecentItemViewModel> LastWeekItems { get; private set; }

        public List<RecentItemViewModel> OlderItems { get; private set; }
        public List<RecentItemViewModel> ThisMonthItems { get; private set; }
        public List<RecentItemViewModel> LastMonthItems { get; private set; }


        public void RefreshList()
        {
            // Without CanViewClients permission this is a no-op, so the buckets keep whatever they
            // held before.
            if (!permissionService.HasPermission(SolneTraPermission.CanViewClients)) return;
            if (recentItems == null)
            {
                // The task is not awaited, so RefreshList returns before the list arrives, and the
                // grouping, including Refresh, runs on a pool thread. A second call made before
                // this fetch completes starts another fetch, because recentItems is still null.
                Task.Run(async () =>
                {
                    recentItems= (await dataRepository.Users.GetUserRecentListAsync()).ToList();
                    SetItemsIntoGroup();
                });
            }
            else
            {
                SetItemsIntoGroup();
            }
        }

        private void SetItemsIntoGroup()
        {
            // Sorting writes back to recentItems, so the cached list stays newest-first between
            // calls.
            recentItems = recentItems.OrderByDescending(x => x.LastAccessed).ToList();

            var allItems = recentItems.Select(c => new RecentItemViewModel
            {
                ClientName = c.ClientName,
                Description = c.Description,
                ModuleType = c.ModuleType,
                ClientId = c.ClientId,
                RelatedEntityId = c.RelatedEntityId,
                LastAccessed = c.LastAccessed
            }).ToList();

            #region Today

            TodayItems = new List<RecentItemViewModel>(allItems.Where(x => x.LastAccessed >= GetStartDate(DateTime.Now) && x.LastAccessed <= GetEndDate(DateTime.Now)));
            // Except removes the bucketed items from the pool. Because the buckets are peeled off
            // in order, each item lands only in the first range it matches.
            allItems = allItems.Except(TodayItems).ToList();

            #endregion

            #region Yesterday

            YesterdayItems = new List<RecentItemViewModel>(allItems.Where(x => x.LastAccessed >= GetStartDate(DateTime.Now.AddDays(-1)) && x.LastAccessed <= GetEndDate(DateTime.Now.AddDays(-1))));
            allItems = allItems.Except(YesterdayItems).ToList();

            #endregion

            #region This Week

            // This Week runs from the most recent Sunday at midnight to the end of the day before
            // yesterday. For example, on Wednesday the 10th it covers Sunday the 7th to Monday the
            // 8th at 23:59:59. On a Sunday or Monday the end falls before the start, so the bucket
            // is empty.
            var endDate = GetEndDate(DateTime.Now.AddDays(-2));
            var startDate = StartOfWeek(DateTime.Now, DayOfWeek.Sunday);
            ThisWeekItems = new List<RecentItemViewModel>(allItems.Where(x => x.LastAccessed >= startDate && x.LastAccessed <= endDate));
            allItems = allItems.Except(ThisWeekItems).ToList();

            #endregion

            #region Last Week

            // Last Week ends on the Saturday before this week's Sunday. Its start is the Sunday on
            // or before the Friday before that. If this week starts on Sunday the 14th, the range
            // is Sunday the 7th 00:00 to Saturday the 13th 23:59:59.
            endDate = GetEndDate(startDate.AddDays(-1));
            startDate = StartOfWeek(endDate.AddDays(-1), DayOfWeek.Sunday);
            LastWeekItems = new List<RecentItemViewModel>(allItems.Where(x => x.LastAccessed >= startDate && x.LastAccessed <= endDate));
            allItems = allItems.Except(LastWeekItems).ToList();

            #endregion

            #region This Month

            // startDate still holds Last Week's start here. If Last Week began on Sunday the 14th,
            // This Month covers the 1st to the 13th at 23:59:59. If Last Week began on or before
            // the 1st, the range is empty and the bucket becomes null.
            endDate = GetEndDate(startDate.AddDays(-1));
            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            if (startDate < endDate)
            {
                ThisMonthItems = new List<RecentItemViewModel>(allItems.Where(x => x.LastAccessed >= startDate && x.LastAccessed <= endDate));
            }
            else
            {
                // The bucket is null rather than an empty list. The HasItems properties check for
                // null before calling Any.
                ThisMonthItems = null;
            }
            if (ThisMonthItems != null) allItems = allItems.Except(ThisMonthItems).ToList();

            #endregion

            #region Last Month

            // startDate is the 1st of the current month at this point, whichever branch ran above.
            // Last Month therefore spans the whole previous calendar month, less whatever earlier
            // buckets already took.
            endDate = GetEndDate(startDate.AddDays(-1));
            startDate = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
            if (startDate < endDate)
            {
                LastMonthItems = new List<RecentItemViewModel>(allItems.Where(x => x.LastAccessed >= startDate && x.LastAccessed <= endDate));
            }
            else
            {
                LastMonthItems = null;
            }
            if (LastMonthItems != null) allItems = allItems.Except(LastMonthItems).ToList();

            #endregion

            // Whatever matched no range lands here, including any timestamp later than the end of
            // today.
            OlderItems = new List<RecentItemViewModel>(allItems);

            // Refresh raises a change notification for all properties at once, which covers both
            // the new lists and the HasItems flags computed from them.
            Refresh();
        }

        public bool TodayHasItems => TodayItems != null && TodayItems.Any();

        public bool YesterdayHasItems => YesterdayItems != null && YesterdayItems.Any();

        public bool ThisWeekHasItems => ThisWeekItems != null && ThisWeekItems.Any();

        public bool LastWeekHasItems => LastWeekItems != null && LastWeekItems.Any();

        public bool OlderHasItems => OlderItems != null && OlderItems.Any();
        public bool LasstMonthHasItems => LastMonthItems != null && LastMonthItems.Any();
        public bool ThisMonthHasItems => ThisMonthItems != null && ThisMonthItems.Any();
        /// <summary>
        /// This is true when every bucket except Older is null or empty. That includes the case
        /// where nothing has been loaded yet.
        /// </summary>
        public bool AllOldItems => !TodayHasItems && !YesterdayHasItems && !ThisWeekHasItems && !LastWeekHasItems && !LasstMonthHasItems && !ThisMonthHasItems;
        public bool ShowCreateClientTip
        {
            get;
            set;
        }

        private DateTime GetStartDate(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }

        private DateTime GetEndDate(DateTime date)
        {
            // The end of the day is 23:59:59 with zero milliseconds.
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }

        private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // diff is the number of days since the requested weekday, from 0 to 6. Adding 7 keeps
            // the value non-negative before the modulo. For a Wednesday (3) with Sunday (0),
            // (7+3)%7 is 3, so the result goes back 3 days. .Date then truncates it to midnight.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// The method is async void to match IHandle's void signature. An event with an item
        /// replaces any entry that has the same SubmissionType and RelatedEntityId, appends the new
        /// one, and trims the list. An event without an item reloads the whole list. Both paths
        /// then regroup.
        /// </summary>
        public async void Handle(UserRecentListChangedEvent message)
        {
            if (message != null && recentItems != null)
            {
                if (message.RecentItem != null)
                {
                    var match = recentItems.FirstOrDefault(x => x.SubmissionType == message.RecentItem.SubmissionType
                                                                && x.RelatedEntityId == message.RecentItem.RelatedEntityId);
                    if (match != null)
                    {
                        recentItems.Remove(match);
                    }
                    recentItems.Add(message.RecentItem);

                    // For example, with a limit of 10, a new unique item makes 11 entries. The
                    // list is sorted newest-first and the first 10 are kept, which drops the
                    // oldest.
                    if (recentItems.Count > dataRepository.Settings.UserRecentListCount)
                    {
                        recentItems = recentItems.OrderByDescending(x => x.LastAccessed).Take(dataRepository.Settings.UserRecentListCount).ToList();
                    }
                }
                else
                {
                    recentItems = (await dataRepository.Users.GetUserRecentListAsync()).ToList();
                }
                SetItemsIntoGroup();
            }
        }

        public async Task LoadClientAsync(RecentItemViewModel model)
        {
            if (model == null) return;
            // The client summary opens read-only for ClientId and is titled with ClientName. The
            // event is published only after the navigation completes, on the UI thread.
            await screenNavigationService.NavigateToViewAsync<ClientSummaryViewModel>(model.ClientName, new Dictionary<InitialiseOption, object>
            {
                {InitialiseOption.ClientId,model.ClientId},
                {InitialiseOption.ReadOnly,true}
            });
            await eventAggregator.PublishOnUIThreadAsync(new ChangeClientViewEvent(model.ModuleType, model.RelatedEntityId));
        }
    }
}
