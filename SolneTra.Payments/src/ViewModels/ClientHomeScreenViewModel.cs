/*
 * Backs a client home-screen tab, shown for business clients, that lists a client's payments and
 * liabilities in one date-filtered grid. Initialise stores the client id and sets the default
 * filter window and both display flags. OnActivate then starts an async load that reads both lists
 * from the repository and may ask the domain service to check them. The load wraps the results as
 * PaymentsAndLiabilitiesModel rows in a collection view sorted newest first. The filter properties
 * and display flags call RefreshGrid, which reapplies GridFilter to that view; the separate
 * Liabilities and Payments properties are filled only by their own sync methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using SolneTra.Common.UI.Helpers;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Payments.Models;

namespace SolneTra.Payments.ViewModels
{
    /// <summary> Business's Payments screen.</summary>
    [Export(typeof(IClientHomeScreen))]
    internal class ClientHomeScreenViewModel : Screen, IClientHomeScreen
    {
        #region Fields

        /// <summary> The domain service. </summary>
        private readonly IDomainService domainService;
        /// <summary>
        /// Read for stored liabilities and payments, and for the user setting that sizes the
        /// default filter window.
        /// </summary>
        private readonly IDataRepository dataRepository;

        /// <summary> The liabilities. </summary>
        private NotifyTaskCompletion<BindableCollection<LiabilityEntity>> liabilities;

        /// <summary> The payments. </summary>
        private NotifyTaskCompletion<BindableCollection<PaymentEntity>> payments;

        /// <summary>
        /// Replaced on each activation and on SyncWithHMRC; RefreshGrid skips refreshing while this
        /// or its Result is null.
        /// </summary>
        private NotifyTaskCompletion<ICollectionView> paymentsAndLiabilities;

        /// <summary>
        /// Both are set by Initialise and read by OnActivate, so Initialise must run first;
        /// otherwise the load uses client id 0 and runs the optional checks.
        /// </summary>
        private int clientId;
        private bool skipOptionalInitialisation;
        /// <summary>
        /// GridFilter compares row dates against these; both setters keep From no later than To.
        /// </summary>
        private DateTime filterFrom;
        private DateTime filterTo;
        /// <summary>
        /// Initialise sets both to true by writing the fields directly, so no RefreshGrid call
        /// happens there.
        /// </summary>
        private bool displayLiabilities;
        private bool displayPayments;

        #endregion

        /// <summary> Initializes a new instance of the <see cref="ClientHomeScreenViewModel" /> class.</summary>
        /// <param name="domainService">The domain service.</param>
        [ImportingConstructor]
        public ClientHomeScreenViewModel(IDomainService domainService, IDataRepository dataRepository)
        {
            this.domainService = domainService;
            this.dataRepository = dataRepository;
            DisplayName = "Payments & Liabilities";
        }

        #region Properties

        /// <summary> Gets the icon name.</summary>
        /// <value> The icon.</value>
        public string Icon
        {
            get { return "Bank"; }
        }

        /// <summary> Gets the tool tip text which is displayed when a mouse is hovered over the Menu Icon.</summary>
        public string ToolTip
        {
            get { return "View any Payments & Liabilities"; }
        }

        /// <summary>Gets the ordering priority of the screen start-up tasks.</summary>
        /// <value>The priority.</value>
        public int Priority
        {
            get { return 600; }
        }

        /// <summary>
        /// Gets whether the selection of the Tab is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the tab is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get { return true; }
        }

        /// <summary>Method to return whether the TaskBar Item is available for the selected Client type.</summary>
        /// <param name="client">The Client.</param>
        /// <returns>Whether the Task Bar Item is available; otherwise <b>False</b>.</returns>
        public bool IsAvailableForClient(ClientEntity client)
        {
            // Only business clients get this tab; any other ClientEntity, or null, gives false.
            return client is BusinessEntity;
        }

        /// <summary> Gets the type of the module.</summary>
        /// <value> The type of the module.</value>
        public ModuleType ModuleType
        {
            get { return ModuleType.PyamentsAndLiabilities; }
        }

        #endregion

        #region Implementation of ITaskBarModule

        /// <summary> A method to initialise the TaskBar Item based on a Client. </summary>
        /// <param name="id">The Client's identifier.</param>
        public void SetupView(int id)
        {
        }

        #endregion

        #region Implementation of ICreator<in ClientHomeScreenViewModel>

        /// <summary>Initialises the class with Client data.</summary>
        /// <param name="clientId">The Client Id.</param>
        /// <param name="skipOptionalInitialisation">if set to <c>true</c> [skip optional initialisation].</param>
        public void Initialise(int clientId, bool skipOptionalInitialisation = false)
        {
            this.clientId = clientId;
            this.skipOptionalInitialisation = skipOptionalInitialisation;
            // The default window runs back FilterRangePayments months from today, so a setting of
            // 3 starts it three calendar months earlier and 0 gives a one-day window. FilterFrom
            // is set first, so on the first call, while filterTo is still default(DateTime), the
            // From setter drags filterTo up to the same value; the next line then sets the real
            // end.
            FilterFrom = DateTime.Now.Date.AddMonths(dataRepository.Settings.UserSettings.FilterRangePayments * -1);
            FilterTo = DateTime.Now.Date;
            displayPayments = true;
            displayLiabilities = true;
        }

        #endregion


        #region Methods

        /// <summary> Resets the total View's controls.</summary>
        public void ResetView()
        {
        }

        /// <summary> Called when activating.</summary>
        protected override void OnActivate()
        {
            // Each activation starts a fresh load from the repository and builds a new view rather
            // than reusing the previous one.
            PaymentsAndLiabilities = new NotifyTaskCompletion<ICollectionView>(GetPaymentsAndLiabilities(this.clientId, this.skipOptionalInitialisation));
        }
        #endregion

        #region Payments and Liabilities to HMRC 

        public NotifyTaskCompletion<BindableCollection<LiabilityEntity>> Liabilities
        {
            get { return liabilities; }
            private set
            {
                liabilities = value;
                NotifyOfPropertyChange(() => Liabilities);
            }
        }

        public NotifyTaskCompletion<BindableCollection<PaymentEntity>> Payments
        {
            get { return payments; }
            private set
            {
                payments = value;
                NotifyOfPropertyChange(() => Payments);
            }
        }

        public NotifyTaskCompletion<ICollectionView> PaymentsAndLiabilities
        {
            get { return paymentsAndLiabilities; }
            private set { paymentsAndLiabilities = value; NotifyOfPropertyChange("PaymentsAndLiabilities"); }
        }

        #endregion

        #region Properties

        public DateTime FilterFrom
        {
            get { return filterFrom; }
            set
            {
                filterFrom = value;
                // Moving the start past the end drags the end along with it so the range never
                // inverts; the grid is refreshed either way.
                if (filterFrom > filterTo)
                {
                    filterTo = filterFrom;
                    NotifyOfPropertyChange(() => FilterTo);
                }
                RefreshGrid();

                NotifyOfPropertyChange("FilterFrom");
            }
        }

        public DateTime FilterTo
        {
            get { return filterTo; }
            set
            {
                filterTo = value;
                // This mirrors FilterFrom: moving the end before the start pulls the start back
                // with it.
                if (filterTo < filterFrom)
                {
                    filterFrom = filterTo;
                    NotifyOfPropertyChange(() => FilterFrom);
                }
                RefreshGrid();

                NotifyOfPropertyChange("FilterTo");
            }
        }

        public bool DisplayPayments
        {
            get { return displayPayments; }
            set
            {
                // This setter raises no property change; it refreshes the grid only when the value
                // actually changes.
                if (displayPayments != value)
                {
                    displayPayments = value;
                    RefreshGrid();
                }
            }
        }

        public bool DisplayLiabilities
        {
            get { return displayLiabilities; }
            set
            {
                if (displayLiabilities != value)
                {
                    displayLiabilities = value;
                    RefreshGrid();
                }
            }
        }

        #endregion

        /// <summary>
        /// Passes forceSync true to the domain service check before rereading liabilities; the
        /// result goes to Liabilities, not to the combined grid.
        /// </summary>
        public void SyncLiabilitiesWithHMRC()
        {
            Liabilities = new NotifyTaskCompletion<BindableCollection<LiabilityEntity>>(GetLiabilities(this.clientId, false, true));
        }

        public void SyncPaymentsWithHMRC()
        {
            Payments = new NotifyTaskCompletion<BindableCollection<PaymentEntity>>(GetPayments(this.clientId, false, true));
        }

        /// <summary>
        /// Rebuilds the combined grid with skipOptionalInitialisation false and forceSync true, so
        /// the checks run even if Initialise asked to skip them.
        /// </summary>
        public void SyncWithHMRC()
        {
            PaymentsAndLiabilities = new NotifyTaskCompletion<ICollectionView>(GetPaymentsAndLiabilities(this.clientId, false, true));
        }

        #region Private Methods

        /// <summary>
        /// The first read only tells the check whether the store is empty. The list is read again
        /// after the check, so the result includes any rows the check stored.
        /// </summary>
        private async Task<BindableCollection<LiabilityEntity>> GetLiabilities(int clientId, bool skipOptionalInitialisation, bool forceSync=false)
        {
            if (!skipOptionalInitialisation)
            {
                // A failure of the first read or of the check is swallowed, so the method still
                // returns whatever the repository holds afterwards.
                try
                {
                    var entities = await dataRepository.GetLiabilitiesAsync(clientId);
                    await domainService.CheckLiabilitiesAsync(clientId, forceSync, !entities.Any());
                }
                catch
                {
                }
            }

            return new BindableCollection<LiabilityEntity>(await dataRepository.GetLiabilitiesAsync(clientId));
        }

        /// <summary>
        /// Follows the same flow as GetLiabilities, but for payments.
        /// </summary>
        private async Task<BindableCollection<PaymentEntity>> GetPayments(int clientId, bool skipOptionalInitialisation, bool forceSync=false)
        {
            if (!skipOptionalInitialisation)
            {
                try
                {
                    var entities = await dataRepository.GetPaymentsAsync(clientId);
                    await domainService.CheckPaymentsAsync(clientId, forceSync, !entities.Any());   
                }
                catch
                {
                }
            }

            return new BindableCollection<PaymentEntity>(await dataRepository.GetPaymentsAsync(clientId));
        }

        private async Task<ICollectionView> GetPaymentsAndLiabilities(int clientId, bool skipOptionalInitialisation, bool forceSync=false)
        {
            var pandl = new List<PaymentsAndLiabilitiesModel>();
            // Both lists are read before the checks so their emptiness can be passed on. If both
            // checks succeed, the lists are read again. If either check throws, the rows from this
            // first read are used.
            var l = await dataRepository.GetLiabilitiesAsync(clientId);
            var p = await dataRepository.GetPaymentsAsync(clientId);

            if (!skipOptionalInitialisation)
            {
                try
                {
                    await domainService.CheckLiabilitiesAsync(clientId, forceSync, !l.Any());
                    await domainService.CheckPaymentsAsync(clientId, forceSync, !p.Any());
                    l = await dataRepository.GetLiabilitiesAsync(clientId);
                    p = await dataRepository.GetPaymentsAsync(clientId);
                }
                catch
                {
                }
            }

            // A null list is skipped rather than failing the whole load.
            if (p != null)
                pandl.AddRange(p.Select(x => new PaymentsAndLiabilitiesModel(x)).ToList());

            if (l != null)
                pandl.AddRange(l.Select(x => new PaymentsAndLiabilitiesModel(x)).ToList());

            // Rows are sorted newest first by Date; rows with a null Date sort last, because
            // descending order puts null after every value.
            var lst = CollectionViewSource.GetDefaultView(pandl.OrderByDescending(x => x.Date));

            // The filter is attached once here; later filter changes only call Refresh on this
            // view, which reruns GridFilter on each row.
            lst.Filter = GridFilter;

            return lst;
        }

        /// <summary>
        /// A row passes when its date, cut to the day, lies within FilterFrom to FilterTo inclusive
        /// and its kind is switched on. For example, with both flags true and a window ending
        /// today, a liability due today is shown. A missing Date counts as DateTime.MinValue, so
        /// that row is hidden unless FilterFrom is MinValue. Objects that are not rows of this
        /// model always pass.
        /// </summary>
        private bool GridFilter(object obj)
        {
            var x = obj as PaymentsAndLiabilitiesModel;

            if (x != null)
            {
                if (x.Date.GetValueOrDefault().Date >= this.FilterFrom)
                {
                    if (x.Date.GetValueOrDefault().Date <= this.FilterTo)
                    {
                        return (this.displayLiabilities && !x.IsPayment) || (this.displayPayments && x.IsPayment);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing until the combined view has loaded, so filter changes made in Initialise
        /// before activation affect no grid.
        /// </summary>
        private void RefreshGrid()
        {
            if (PaymentsAndLiabilities != null && PaymentsAndLiabilities.Result != null)
            {
                PaymentsAndLiabilities.Result.Refresh();
            }
        }
        #endregion
    }
}
