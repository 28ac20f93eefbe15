/*
 * Acts as the VAT module's client home screen, a Caliburn conductor that shows one child at a
 * time: either the update period summary or the selected period's details. The constructor builds
 * both children and gives each one a callback that switches to the other. Initialise loads the
 * summary for a client, then runs an optional anti-fraud header check whose failures are
 * swallowed.
 */
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace SolneTra.VAT.ViewModels
{
    [Export(typeof(IClientHomeScreen))]
    class ApiHomeScreenViewModel : Conductor<Screen>, IClientHomeScreen
    {
        private readonly VatSummaryViewModel vatSummaryViewModel;
        private readonly VatPeriodViewModel vatPeriodViewModel;
        private readonly IPermissionService permissionService;
        private readonly ITutorialService tutorialService;
        private readonly IDataRepository dataRepository;
        private readonly IScreenNavigationService screenNavigationService;

        [ImportingConstructor]
        public ApiHomeScreenViewModel([ImportMany(typeof(IVatImportSummaryService))]IEnumerable<IVatImportSummaryService> importServices,
            IDataRepository dataRepository, IMessagingService messagingService, IDomainService domainService, IScreenNavigationService screenNavigationService,
            IEventAggregator eventAggregator, IPrintingService printingService, IPermissionService permissionService, ITutorialService tutorialService)
        {
            DisplayName = "VAT";

            this.permissionService = permissionService;
            this.tutorialService = tutorialService;
            this.dataRepository = dataRepository;
            this.screenNavigationService = screenNavigationService;

            // This callback lets the summary open the period details without holding a reference
            // to this conductor.
            vatSummaryViewModel = new VatSummaryViewModel(dataRepository, messagingService, domainService, eventAggregator, () => DisplayPeriodDetails());
            // This callback returns to the summary, and the import services gathered by MEF go
            // only to the period screen.
            vatPeriodViewModel = new VatPeriodViewModel(importServices, dataRepository, messagingService, screenNavigationService, domainService, eventAggregator, printingService, () => DisplayVatSummary());
        }

        public string Icon => UIFunctions.GetModuleIcon(ModuleType.VAT);

        public string ToolTip
        {
            get
            {
                // Uses the same licence check as IsEnabled, so the text can explain why the module
                // is disabled.
                if (IsEnabled)
                    return "Process VAT periods";
                else
                    return "Process VAT periods\n(Disabled as logged in user does not have a VAT licence)";
            }
        }

        public bool IsEnabled => permissionService.CanViewModule(LicenceType.VAT);

        public int Priority => 99;


        /// <summary>
        /// Only business clients get this screen; any other ClientEntity gets false.
        /// </summary>
        public bool IsAvailableForClient(ClientEntity client) => client is BusinessEntity;


        /// <summary>
        /// The header check starts only after the summary has finished initialising.
        /// </summary>
        public async void Initialise(int clientId, bool skipOptionalInitialisation = false)
        {
            await vatSummaryViewModel.InitialiseAsync(clientId, skipOptionalInitialisation);
            await DoAntiFraudHeaderCheck();
        }

        public ModuleType ModuleType => ModuleType.VAT;

        public async void SetupView(int id)
        {
            // The result decides whether to open the details for period id; when it is false, the
            // current view stays.
            var showDetails = vatSummaryViewModel.SetSelectedUpdatePeriod(id);
            if (showDetails)
                await DisplayPeriodDetails();
        }

        public void ResetView()
        {
            DisplayVatSummary();
        }

        public void DisplayVatSummary()
        {
            // Tips from the previous screen are hidden before the summary is activated, and the
            // new tip request is not awaited.
            tutorialService.HideTutorialTips();
            ActivateItem(vatSummaryViewModel);
            tutorialService.DisplayTutorialTipsForSectionAsync(Common.UI.Interfaces.TutorialSections.Client, 0);
        }

        /// <summary>
        /// Switches the client summary to the Submissions module, with no submission selected.
        /// </summary>
        public Task Submissions() => screenNavigationService.NavigateToViewAsync(ModuleType.Submission, 0);

        public async Task DisplayPeriodDetails()
        {
            // With no period selected, the call does nothing and the summary stays active.
            if (vatSummaryViewModel.SelectedUpdatePeriod != null)
            {
                ActivateItem(vatPeriodViewModel);
                await vatPeriodViewModel.InitialiseAsync(vatSummaryViewModel.SelectedUpdatePeriod);
            }
        }

        private async Task DoAntiFraudHeaderCheck()
        {
            try
            {
                // The check runs only when the settings flag is on, and any exception is caught
                // and discarded, so it cannot break Initialise.
                if (dataRepository.Settings.DoAntiFraudHeaderCheck)
                {
                    // check that anti fraud header data is valid
                    await Caliburn.Micro.IoC.Get<Hmrc.Domain.Interfaces.IVatApi>().ValidateAntiFraudHeadersAsync();
                }
            }
            catch { }
        }
    }
}
