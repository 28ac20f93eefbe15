/*
 * Shows one client's home area as a conductor that keeps a single module screen active at a time.
 * Module screens are imported through MEF and sorted by Priority. InitialiseAsync loads the
 * client, keeps only the modules available for that client, initialises each with the client id,
 * and selects the first enabled one. Selecting a module activates it through the conductor, and
 * every processed activation resets that module's view. Aggregator events switch the active module
 * by ModuleType, or replace Client so that ClientName refreshes.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Common.UI;
using SolneTra.Domain.Models;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Events;

namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    [Export(typeof(ClientSummaryViewModel))]
    public class ClientSummaryViewModel : Conductor<IClientHomeScreen>.Collection.OneActive, IInitialisableScreen, IHandle<ChangeClientViewEvent>, IHandle<ClientEntityChangedEvent>
    {
        private readonly IDataRepository dataRepository;
        private readonly IEnumerable<IClientHomeScreen> allModules;
        private readonly IMessagingService messagingService;

        private IClientHomeScreen selectedModule;

        public ClientEntity Client { get; private set; }

        [ImportingConstructor]
        public ClientSummaryViewModel([ImportMany(typeof(IClientHomeScreen))]IEnumerable<IClientHomeScreen> items, IDataRepository dataRepository, IMessagingService messagingService, IEventAggregator eventAggregator, ClientDetailsViewModel clientDetailsViewModel)
        {
            // OrderBy is deferred, so each enumeration of allModules sorts the imported items
            // again. The sort is stable, so modules with equal Priority keep their import order.
            this.allModules = items.OrderBy(x => x.Priority);
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            ClientDetails = clientDetailsViewModel;

            // Subscribing in the constructor is what lets the two Handle methods below receive
            // aggregator events for the whole life of this instance.
            eventAggregator.Subscribe(this);
        }

        public IClientHomeScreen SelectedModule
        {
            get { return selectedModule; }
            set
            {
                // A module with the same ModuleType as the current one, such as the module already
                // on show picked again, is reset before it is activated.
                if (value != null && selectedModule != null && selectedModule.ModuleType == value.ModuleType)
                {
                    value.ResetView();
                }

                this.selectedModule = value;
                // The conductor makes this the single active item and then calls
                // OnActivationProcessed.
                this.ActivateItem(value);
                NotifyOfPropertyChange(() => SelectedModule);
            }
        }

        protected override void OnActivationProcessed(IClientHomeScreen item, bool success)
        {
            base.OnActivationProcessed(item, success);

            // The item is null when the selection is cleared, for example when no module is
            // enabled after initialisation.
            if (item != null)
            {
                item.ResetView();
            }
        }

        /// <summary>
        /// Returns true only when a ClientId is given and it loads a client that is not deleted;
        /// a missing option returns false with no message.
        /// </summary>
        public async Task<bool> InitialiseAsync(IDictionary<InitialiseOption, object> initliseOptions)
        {
            if (initliseOptions != null && initliseOptions.ContainsKey(InitialiseOption.ClientId))
            {
                // The option value must be a boxed int; any other type makes the unboxing cast
                // throw.
                var databaseId = (int)initliseOptions[InitialiseOption.ClientId];
                // A zero id throws rather than returning false, unlike a missing ClientId option.
                if (databaseId == 0) throw new InvalidOperationException("ClientId is 0 in ClientSummaryViewModel Initialise");

                this.Client = await this.dataRepository.Clients.GetClientAsync(databaseId);

                if (Client != null && !Client.IsDeleted)
                {
                    // The repository's current client id is set before ClientDetails and the
                    // modules are given the client below.
                    this.dataRepository.CurrentClientId = this.Client.Id;

                    // This value comes from SkipObligationCheck and is passed to every module as
                    // the second argument of Initialise.
                    var resetView = false;
                    if (initliseOptions.ContainsKey(InitialiseOption.SkipObligationCheck))
                    {
                        // SkipObligationCheck is optional and defaults to false.
                        resetView = (bool)initliseOptions[InitialiseOption.SkipObligationCheck];
                    }

                    ClientDetails.SetClient(Client);

                    // Clearing first removes modules left over from a previously loaded client
                    // before the filtered set is added.
                    Items.Clear();
                    Items.AddRange(allModules.Where(x => x.IsAvailableForClient(Client)));

                    foreach (var item in Items)
                    {
                        item.Initialise(Client.Id, resetView);
                    }
                    // If no module is enabled, FirstOrDefault yields null and no module is made
                    // active.
                    this.SelectedModule = Items.FirstOrDefault(x => x.IsEnabled);

                    return true;
                }

                // Both a client that was not found and a deleted client lead to this same message
                // and a false result.
                messagingService.ShowMessage("The client has been deleted", DialogType.Message);
            }

            return false;
        }

        public ClientDetailsViewModel ClientDetails { get; private set; }

        public string ClientName => Client?.DisplayName;

        public void Handle(ChangeClientViewEvent message)
        {
            // The search runs over every imported module, not only the ones filtered into Items
            // for this client. An event whose View matches no module is ignored.
            var moduleToSwitchTo = allModules.FirstOrDefault(x => x.ModuleType == message.View);

            if (moduleToSwitchTo != null)
            {
                this.SelectedModule = moduleToSwitchTo;
                // SetupView runs after the selection, and therefore after the ResetView that
                // activation triggers, so the event's Id is applied to a freshly reset view.
                moduleToSwitchTo.SetupView(message.Id);
            }
        }

        public void AuditTrailLogs()
        {
            // This follows the same pattern as the event handler, using ModuleType.Blank and a
            // fixed SetupView argument of 1.
            var moduleToSwitchTo = allModules.FirstOrDefault(x => x.ModuleType == ModuleType.Blank);

            if (moduleToSwitchTo != null)
            {
                this.SelectedModule = moduleToSwitchTo;
                moduleToSwitchTo.SetupView(1);
            }
        }

        public void Handle(ClientEntityChangedEvent message)
        {
            // A null message or a null ClientChanged is ignored. Only ClientName is notified, and
            // ClientDetails is left as it was.
            if (message != null && message.ClientChanged != null)
            {
                this.Client = message.ClientChanged;
                NotifyOfPropertyChange(() => ClientName);
            }
        }
    }
}
