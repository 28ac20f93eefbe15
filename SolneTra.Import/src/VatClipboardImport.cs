/*
 * Offers clipboard import as an exported VAT summary source: Import builds an
 * ImportFromClipboardViewModel for the given period and shows it as a dialog through the messaging
 * service. The view model's VatSummary is handed back only when the dialog reports success.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Models;
using SolneTra.Import.ViewModels;

namespace SolneTra.Import
{
    [Export(typeof(IVatImportSummaryService))]
    internal class VatClipboardImport : IVatImportSummaryService
    {
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;

        [ImportingConstructor]
        public VatClipboardImport(IMessagingService messagingService, IDataRepository dataRepository)
        {
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
        }

        public string Name => "Clipboard";

        public string IconKind => "ClipboardText";

        public VatSummaryEntity Import(int periodId)
        {
            var viewModel = new ImportFromClipboardViewModel(dataRepository, messagingService, periodId);
            var import = messagingService.DisplayDialog(viewModel, false);
            // The dialog result is a nullable flag, so both a null and a false result fall through
            // and return null, which callers must read as no summary imported.
            if (import != null && (bool) import)
            {
                return viewModel.VatSummary;
            }

            return null;
        }
    }
}
