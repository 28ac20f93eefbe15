/*
 * Drives the practice statistics screen with two pie charts: one splits business clients by
 * business type, the other splits the selected month's update periods by status. Each chart is a
 * NotifyTaskCompletion that is replaced whole on refresh, so bindings see a new wrapper each time.
 * The month list covers three months either side of the current one; Initialise selects the
 * current month, and every SelectedPeriodMonth assignment starts a new period-chart load from the
 * first module by priority. Clicking a period slice maps its title back to a PeriodStatus and
 * opens a PeriodStatusViewModel dialog for that status and month.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using LiveCharts;
using LiveCharts.Wpf;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.PracticeStats.Models;
using SolneTra.Domain.Models;

namespace SolneTra.PracticeStats.ViewModels
{
    [Export(typeof(PracticeStatsViewModel))]
    public class PracticeStatsViewModel : Screen
    {
        #region Fields

        private readonly IDataRepository dataRepository;
        /// <summary>
        /// Sorted by Priority in the constructor; only the first entry supplies period statistics.
        /// </summary>
        private readonly List<IModulePracticeStats> allModules;
        private readonly IEventAggregator eventAggregator;
        private readonly IMessagingService messagingService;
        private readonly IPrintingService printingService;
        /// <summary>
        /// Filled by GetPracticeChartData and read by SetPracticeChartData; it stays null until the
        /// first practice refresh.
        /// </summary>
        private List<ClientEntity> allClients;
 
        private NotifyTaskCompletion<SeriesCollection> practiceChartData;
        private NotifyTaskCompletion<SeriesCollection> updatePeriodChartData;

        private UpdatePeriodMonth selectedPeriodMonth;

        private readonly Brush acceptedBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 185, 217, 164));
        private readonly Brush finalisedBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 253, 160, 125));

        #endregion

        #region Constructors

        [ImportingConstructor]
        public PracticeStatsViewModel([ImportMany] IEnumerable<IModulePracticeStats> items,
            IDataRepository dataRepository, IEventAggregator eventAggregator, IPrintingService printingService, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            this.eventAggregator = eventAggregator;
            this.messagingService = messagingService;
            this.printingService = printingService;

            eventAggregator.Subscribe(this);

            // The sort is ascending, so the module with the lowest Priority value ends up at
            // allModules[0].
            allModules = items.OrderBy(x => x.Priority).ToList();

            var months = new List<UpdatePeriodMonth> { new UpdatePeriodMonth(DateTime.Now) };

            // Adds the months one to three ahead and one to three behind, giving seven entries;
            // after sorting by date the current month sits in the middle, at index 3.
            for (var i = 1; i <= 3; i++)
            {
                months.Add(new UpdatePeriodMonth(DateTime.Now.AddMonths(i)));
                months.Add(new UpdatePeriodMonth(DateTime.Now.AddMonths(-i)));
            }

            PeriodMonths = months.OrderBy(x => x.Date).ToList();

            // No CanExecuteDelegate is set, so the command is always enabled.
            DataClickCommand = new MyCommand<ChartPoint>
            {
                ExecuteDelegate = p => PieClick(p)
            };
        }

        public void Initialise()
        {
            // Must run before RefreshMonthlyPeriodStats, because the period load reads
            // SelectedPeriodMonth; the current month was added in the constructor for First to
            // find.
            SelectedPeriodMonth = PeriodMonths.First(x => x.Month == DateTime.Now.Month && x.Year == DateTime.Now.Year);
        }

        private async Task<SeriesCollection> GetPracticeChartData()
        {
            // The client list is cached in allClients before the chart is built from it.
            allClients = (await dataRepository.Clients.GetAllClientsAsync()).ToList();
            return SetPracticeChartData();
        }

        private async Task<SeriesCollection> GetUpdatePeriodChartData()
        {
            // With no modules the task result is null, so the chart gets no series.
            if (allModules != null && allModules.Any())
            {
                // Month and year are read when this method is called, before the first await, so a
                // later change of selection starts its own load.
                var data = await allModules[0].GetUpdatePeriodStatsForMonthAsync(SelectedPeriodMonth.Month, SelectedPeriodMonth.Year);

                return SetUpdatePeriodChartData(data);
            }

            return null;
        }

        #endregion

        #region Public Properties

        public NotifyTaskCompletion<SeriesCollection> PracticeChartData
        {
            get => practiceChartData;
            private set
            {
                practiceChartData = value;
                NotifyOfPropertyChange(() => PracticeChartData);
            }
        }

        public NotifyTaskCompletion<SeriesCollection> UpdatePeriodChartData
        {
            get => updatePeriodChartData;
            private set
            {
                updatePeriodChartData = value;
                NotifyOfPropertyChange(() => UpdatePeriodChartData);
            }
        }

        public List<UpdatePeriodMonth> PeriodMonths { get; }

        public UpdatePeriodMonth SelectedPeriodMonth
        {
            get { return selectedPeriodMonth; }
            set
            {
                 // The setter does not compare values, so assigning the same month again still
                 // starts a fresh load.
                 selectedPeriodMonth = value;
                NotifyOfPropertyChange(() => SelectedPeriodMonth);
                UpdatePeriodChartData = new NotifyTaskCompletion<SeriesCollection>(GetUpdatePeriodChartData());
            }
        }

        private SeriesCollection SetPracticeChartData()
        {
            int total = 0;
            int soleTrades = 0;
            int partnerships = 0;
            int llps = 0;

            if (allClients != null)
            {
                // Clients that are not business entities are left out; total counts every business
                // client, including types that get no slice.
                var businessClients = allClients.Where(x => x is BusinessEntity).Cast<BusinessEntity>();
                total = businessClients.Count();
                soleTrades = businessClients.Count(x => x.BusinessType == BusinessType.SoleTrader);
                partnerships = businessClients.Count(x => x.BusinessType == BusinessType.Partnership);
                llps = businessClients.Count(x => x.BusinessType == BusinessType.LimitedCompany);
            }
            var seriesCollection = new SeriesCollection();

            // For example, 10 business clients with 6 sole traders, 0 partnerships and 4 limited
            // companies give two slices; a zero count gets no slice, and no business clients give
            // an empty collection.
            if (total > 0)
            {
                if (soleTrades > 0)
                {
                    seriesCollection.Add(new PieSeries
                    {
                        Title = "Sole trades",
                        Values = new ChartValues<int> { soleTrades },
                        DataLabels = false
                    });
                }

                if (partnerships > 0)
                {
                    seriesCollection.Add(new PieSeries
                    {
                        Title = "Partnerships",
                        Values = new ChartValues<int> { partnerships },
                        DataLabels = false
                    });
                }

                if (llps > 0)
                {
                    seriesCollection.Add(new PieSeries
                    {
                        Title = "Limited companies",
                        Values = new ChartValues<int> { llps },
                        DataLabels = false
                    });
                }
            }

            return seriesCollection;
        }

        private SeriesCollection SetUpdatePeriodChartData(IEnumerable<KeyValuePair<string, int>> data)
        {
            var seriesCollection = new SeriesCollection();

            foreach (var k in data)
            {
                // Each key becomes one slice holding a single value; the key is also the title
                // that GetFillForData colours and PieClick maps back to a status.
                seriesCollection.Add(new PieSeries{Title = k.Key, Values = new ChartValues<int>{k.Value}, DataLabels = false, Fill = GetFillForData(k.Key)});
            }

            return seriesCollection;
        }

        private Brush GetFillForData(string title)
        {
            // Matching is case-insensitive through ToLower; a null title would throw here.
            switch (title.ToLower())
            {
                case "data entry":
                    return Brushes.DarkGray;
                case "accepted":
                    return acceptedBrush;
                case "finalised":
                    return finalisedBrush;
                case "rejected":
                    return Brushes.Crimson;
            }

            // Titles not listed share the finalised colour.
            return finalisedBrush;
        }

        #endregion

        #region Public Methods

        public void RefreshPracticeStats()
        {
            // Reads all clients again on every call.
            PracticeChartData = new NotifyTaskCompletion<SeriesCollection>(GetPracticeChartData());
        }

        public void RefreshMonthlyPeriodStats()
        {
            UpdatePeriodChartData = new NotifyTaskCompletion<SeriesCollection>(GetUpdatePeriodChartData());
        }

        #endregion

        public MyCommand<ChartPoint> DataClickCommand { get; set; }

        /// <summary>
        /// The slice title is mapped back to a status; titles not listed, such as "data entry", map
        /// to None (the data-entry status).
        /// </summary>
        public void PieClick(ChartPoint p)
        {
            if (p != null)
            {
                PeriodStatus status;
                // Uses the same lowercase titles as GetFillForData, so any change to the slice
                // keys must be made here too.
                switch (p.SeriesView.Title.ToLower())
                {
                    case "accepted":
                        status = PeriodStatus.Accepted;
                        break;
                    case "finalised":
                        status = PeriodStatus.Finalised;
                        break;
                    case "rejected":
                        status = PeriodStatus.Rejected;
                        break;
                    default:
                        status = PeriodStatus.None;
                        break;
                }

                // The dialog opens with the clicked status preselected for the currently selected
                // month.
                var viewModel = new PeriodStatusViewModel(dataRepository, status, eventAggregator, printingService, SelectedPeriodMonth.Month, SelectedPeriodMonth.Year);

                messagingService.DisplayDialog(viewModel, false);
            }
        }
    }
}
