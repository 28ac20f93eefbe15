/*
 * Holds a display name and web address for a help view; both fall back to defaults when the caller
 * passes none.
 */
using Caliburn.Micro;

namespace SolneTra.Desktop.UI.ViewModels.Help
{
    internal class WebHelpViewModel : Screen
    {
        public WebHelpViewModel(string webUrl = "https://www.vendor-help.example/Help/MTDfVAT", string displayName = "MTD SolneTra - Web help")
        {
            DisplayName = displayName;
            WebAddress = webUrl;
        }

        public string WebAddress { get; }
    }
}
