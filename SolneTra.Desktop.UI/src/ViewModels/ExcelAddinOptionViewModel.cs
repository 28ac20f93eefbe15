/*
 * Offers to install the Excel add-in; either answer closes the hosting screen.
 */
using Caliburn.Micro;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Common.UI.Interfaces;

namespace SolneTra.Desktop.UI.ViewModels
{
    class ExcelAddinOptionViewModel : Screen
    {
        private readonly IMessagingService messagingService;

        public ExcelAddinOptionViewModel(IMessagingService messagingService)
        {
            DisplayName = "MTD SolneTra Excel Add-in";
            this.messagingService = messagingService;
        }

        public void Yes()
        {
            // Installs the add-in, confirms it, then disposes the helper; the parent is closed
            // only when it is not null, and it must be a Screen for the cast to succeed.
            using (ExcelAddinHelper helper = new ExcelAddinHelper())
            {
                helper.InstallVatAddin();
                messagingService.ShowMessage("Excel add-in successfully installed", DialogType.Message);
            }

            ((Screen)Parent)?.TryClose();
        }

        public void No()
        {
            ((Screen)Parent)?.TryClose();
        }
    }
}
