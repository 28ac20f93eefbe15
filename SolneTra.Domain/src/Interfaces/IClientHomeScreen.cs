using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    /// <summary>
    /// Implemented by each module that shows a button on the client home screen.
    /// </summary>
    public interface IClientHomeScreen
    {
        /// <summary>
        /// The Icon to use within the home screen button. Uses Modern Font UI Awsome Icon: https://materialdesignicons.com
        /// </summary>
        string Icon { get; }
        /// <summary>
        /// The tooltip to display when hovering over the home screen icon
        /// </summary>
        string ToolTip { get; }
        /// <summary>
        /// An Int used to determine the order the panels are displayed.
        /// </summary>
        int Priority { get; }
        /// <summary>
        /// Has this feature been enabled (If No then no home screen icon will be displayed.
        /// </summary>
        bool IsEnabled { get; }
        /// <summary>
        /// Is the feature available for the current Client (comparing feature to sectors that client can have)
        /// </summary>
        /// <param name="client">The client to speak against</param>
        bool IsAvailableForClient(ClientEntity client);

        /// <summary>
        /// Gets the moduleType this is related to
        /// </summary>
        ModuleType ModuleType { get; }

        /// <summary>
        /// Initialises the Client Home Screen UI Panel.
        /// </summary>
        /// <param name="id">Client Id</param>
        void SetupView(int id);

        /// <summary>
        /// Initialise any core background elements for this module for the current client.
        /// </summary>
        void Initialise(int clientId, bool skipOptionalInitialisation = false);

        /// <summary>
        /// Resets the panel to its initial load view (i.e. the view seen when activated)
        /// </summary>
        /// <example>
        /// Imagine the panel has detail and then a user goes into settings.  Once in settings they select
        // another client.  At his point the panel will be switched to detail rather than initial screen (i.e. no client)
        // to prevent this, perform a ResetPanel to reset the panel to its initial load view
        /// </example>
        void ResetView();
    }
}
