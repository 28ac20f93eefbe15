/*
 * Shows a dialog listing client VAT periods for one month, filtered by a status chosen through a
 * selector index. The repository load runs inside a NotifyTaskCompletion; when it finishes, its
 * collection view gets ClientFilter, and each later index change calls Refresh so the filter reads
 * the new index. CanPrintStatus is raised again both when the task changes and when the index
 * changes, and PrintStatus sends the filtered rows with a "Month Year" caption. Choosing a row
 * publishes client and view events, then closes the hosting screen.
 */
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using Caliburn.Micro;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using SolneTra.Domain.Interfaces.Services;
using System;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Events;
using SolneTra.Domain.Models;

namespace SolneTra.PracticeStats.ViewModels
{
    internal class PeriodStatusViewModel : Screen
    {
        #region Fields

        private NotifyTaskCompletion<ICollectionView> clientPeriodData;
        private readonly IDataRepository dataRepository;
        private readonly IEventAggregator eventAggregator;
        private readonly IPrintingService printingService;
        private int selectedStatusIndex;

        #endregion

        #region Constructors

        public PeriodStatusViewModel(IDataRepository dataRepository, PeriodStatus status, IEventAggregator eventAggregator, IPrintingService printingService, int month, int year)
        {
            this.dataRepository = dataRepository;
            this.printingService = printingService;
            this.eventAggregator = eventAggregator;

            Year = year.ToString();
            // A new DateTimeFormatInfo is culture-independent, so month names stay the same
            // whatever the user's culture; a month outside 1 to 13 throws.
            Month = new DateTimeFormatInfo().GetMonthName(month);

            // The data task starts here; the filter is attached when the load finishes
            // (GetPeriodStatusData), and later status changes only call Refresh, which re-runs it.
            ClientPeriodData = new NotifyTaskCompletion<ICollectionView>(GetPeriodStatusData(month, year));
            // Any property change on the task wrapper, including its completion, makes the view
            // check again whether printing is possible.
            ClientPeriodData.PropertyChanged += (s, e) => NotifyOfPropertyChange(() => CanPrintStatus);

            // This runs after the task is created; if the data has not loaded yet, Result is null
            // and Refresh is skipped, and the filter reads this index once it is attached.
            SelectedStatusIndex = GetIndexFromStaus(status);
        }

        #endregion

        #region Public Properties

        public string Year { get; }

        public string Month { get; }
        public int SelectedStatusIndex
        {
            get { return selectedStatusIndex; }
            set
            {
                // Setting the same index again does nothing, so no refresh or notification fires.
                if (selectedStatusIndex != value)
                {
                    selectedStatusIndex = value;
                    NotifyOfPropertyChange(nameof(SelectedStatusIndex));
                    ClientPeriodData?.Result?.Refresh();
                    NotifyOfPropertyChange(() => CanPrintStatus);
                }
            }
        }

        public NotifyTaskCompletion<ICollectionView> ClientPeriodData
        {
            get { return clientPeriodData; }
            private set
            {
                clientPeriodData = value;
                NotifyOfPropertyChange(nameof(ClientPeriodData));
            }
        }

        #endregion

        #region Public Methods

        public void Close()
        {
            (Parent as Screen)?.TryClose();
        }

        public async Task ViewPeriodAsyn(ClientPeriodStatus client)
        {
            // A null row is ignored.
            if (client != null)
            {
                // The client change is published first, then the VAT view is asked to show this
                // period, and after both the dialog closes.
                await eventAggregator.PublishOnUIThreadAsync(new ChangeClientEvent(client.ClientId, true));
                await eventAggregator.PublishOnUIThreadAsync(new ChangeClientViewEvent(ModuleType.VAT, client.PeriodId));
                Close();
            }
        }

        /// <summary>
        /// Enumerating an ICollectionView yields only the items that pass its filter, so printing
        /// is enabled only when the current status shows at least one row.
        /// </summary>
        public bool CanPrintStatus =>
            ClientPeriodData.Result != null && ClientPeriodData.Result.Cast<ClientPeriodStatus>().Any();


        public void PrintStatus()
        {
            // Only the filtered rows are printed, because the view itself is enumerated.
            printingService.PrintClientStatusReport(ClientPeriodData.Result.Cast<ClientPeriodStatus>().ToList(), Month + " " + Year);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Index 0 lets every row through; any other index keeps only ClientPeriodStatus items
        /// whose status matches, and objects of other types pass. For example, index 3 keeps only
        /// Finalised rows.
        /// </summary>
        private bool ClientFilter(object obj)
        {
            var isValid = true;

            if (SelectedStatusIndex != 0)
            {
                if (obj is ClientPeriodStatus client)
                {
                    return client.Status == GetStausFromIndex(SelectedStatusIndex);
                }
            }

            return isValid;
        }

        private async Task<ICollectionView> GetPeriodStatusData(int month, int year)
        {
            var periods = await dataRepository.VAT.GetUpdatePeriodListForMonthAsync(month, year);
            // This is the default view of the returned collection; the filter set here runs again
            // on every Refresh.
            var view = CollectionViewSource.GetDefaultView(periods);
            view.Filter = new Predicate<object>(ClientFilter);
            return view;
        }

        /// <summary>
        /// Must stay the inverse of GetIndexFromStaus: 1 None (data entry), 2 Accepted, 3 Finalised, 4
        /// Rejected; unknown indexes fall back to None.
        /// </summary>
        private PeriodStatus GetStausFromIndex(int index)
        {
            switch (index)
            {
                case 2:
                    return PeriodStatus.Accepted;
                case 3:
                    return PeriodStatus.Finalised;
                case 4:
                    return PeriodStatus.Rejected;
                default:
                    return PeriodStatus.None;
            }
        }

        private int GetIndexFromStaus(PeriodStatus status)
        {
            switch (status)
            {
                case PeriodStatus.None:
                    return 1;
                case PeriodStatus.Accepted:
                    return 2;
                case PeriodStatus.Finalised:
                    return 3;
                case PeriodStatus.Rejected:
                    return 4;
                default:
                    // Statuses not listed map to 0, which shows all rows.
                    return 0;
            }
        }

        #endregion
    }
}
