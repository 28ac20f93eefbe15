/*
 * Offers Sage Accounts as a VAT summary import source, exported through MEF so a host can find it
 * as an IVatImportSummaryService. Import opens a SummaryImportViewModel dialog for the given
 * period and passes on the summary that dialog built.
 */
using System.ComponentModel.Composition;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Domain.Models;
using SolneTra.Import.Sage.ViewModels;

namespace SolneTra.Import.Sage
{
    [Export(typeof(IVatImportSummaryService))]
    // ReSharper disable once UnusedMember.Global
    internal class SageSummaryImport : IVatImportSummaryService
    {
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;

        [ImportingConstructor]
        public SageSummaryImport(IMessagingService messagingService, IDataRepository dataRepository)
        {
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
        }
                
        #region Implementation of IVatImportSummaryService

        public string Name => "Sage Accounts";

        public string IconKind => "FileChart";

        public VatSummaryEntity Import(int periodId)
        {            
            var viewModel = new SummaryImportViewModel(dataRepository, messagingService, periodId);
            var result = messagingService.DisplayDialog(viewModel, false);

            // A null or false dialog result, for example after Cancel, yields null; only a true
            // result returns the view model's VatSummary.
            if (result.HasValue && result.Value)
            {
                return viewModel.VatSummary;
            }

            return null;
        }

        #endregion
    }
}
