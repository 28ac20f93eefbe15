using Caliburn.Micro;
using SolneTra.Common.UI.ViewModels.Audit;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using System.ComponentModel.Composition;

namespace SolneTra.Blank.ViewModels
{
    /// <summary>
    /// The Client Home Screen View model, this will be used as the top level View Model for the Client home screen menu items.
    /// </summary>
    [Export(typeof(IClientHomeScreen))]
    internal class ClientHomeScreenViewModel : Conductor<Screen>, IClientHomeScreen
    {
        #region Private Variables

        /// <summary>
        /// Imported through MEF and reused for every activation rather than created per selection.
        /// </summary>
        private readonly ClientAuditLogsViewModel clientAuditLogsViewModel;

        #endregion Private Variables

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        [ImportingConstructor]
        public ClientHomeScreenViewModel(ClientAuditLogsViewModel clientAuditLogsViewModel)
        {
            DisplayName = "blank";

            this.clientAuditLogsViewModel = clientAuditLogsViewModel;
        }

        #endregion Constructor

        #region Public Properties

        public string Icon { get { return string.Empty; } }

        public string ToolTip { get { return string.Empty; } }

        public bool IsEnabled { get { return true; } }

        public int Priority { get { return 1000; } }

        /// <summary>
        /// Returns if the blank client home screen menu is available
        /// </summary>
        public bool IsAvailableForClient(ClientEntity client)
        {
            // The menu is offered for every client, whatever client is passed.
            return true;
        }

        public int ClientId { get; set; }

        /// <summary>
        /// Gets the module type for this tile/view model.
        /// </summary>
        public ModuleType ModuleType { get { return ModuleType.Blank; } }

        #endregion Public Properties

        /// <summary>
        /// Sets the content loaded in the main view
        /// </summary>
        public void SetupView(int id)
        {
            // Only id 1 has content; any other id leaves the current active item unchanged.
            switch (id)
            {
                case 1:
                    // ClientId must be copied before Initialise so the audit log loads for the
                    // client set by Initialise.
                    clientAuditLogsViewModel.ClientId = ClientId;
                    clientAuditLogsViewModel.Initialise();
                    // The child is set up before activation, so it is already loaded for the
                    // selected client when shown.
                    ActivateItem(clientAuditLogsViewModel);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Generic initialise method for the home screen menu
        /// </summary>
        public void Initialise(int clientId, bool skipOptionalInitialisation = false)
        {
            // Only stores the id; nothing loads until SetupView is called.
            ClientId = clientId;
        }

        public void ResetView()
        {

        }
    }
}
