/*
 * Exported through MEF as an IVatImportSummaryService for VAT imports. Import shows a CSV summary
 * import dialog for the given period. It returns the VatSummary the dialog built only when the
 * dialog is confirmed.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Models;
using SolneTra.Import.Csv.ViewModels;
using System.ComponentModel.Composition;

namespace SolneTra.Import.Csv
{
    [Export(typeof(IVatImportSummaryService))]
    internal class CsvSummaryImport : IVatImportSummaryService
    {
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;

        /// <summary>
        /// MEF supplies both services when it creates the export.
        /// </summary>
        [ImportingConstructor]
        public CsvSummaryImport(IMessagingService messagingService, IDataRepository dataRepository)
        {
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
        }

        public ImportType ImportType => ImportType.VAT;

        public string Name => "CSV File";

        public string IconKind => "FileDocument";

        public VatSummaryEntity Import(int periodId)
        {
            var viewModel = new SummaryVatImportViewModel(dataRepository, messagingService, periodId);
            var result = messagingService.DisplayDialog(viewModel);
            // DisplayDialog returns a nullable bool, so a closed or cancelled dialog (null or
            // false) makes Import return null.
            if (result.HasValue && result.Value)
                return viewModel.VatSummary;
            return null;
        }
    }
}
