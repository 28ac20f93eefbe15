/*
 * Runs the bulk CSV VAT import as a chain of dialogs. The mapping wizard produces RowsToImport. If
 * the user asked for it, rows with no matched client (ClientId -1) go to a new-client dialog,
 * which sets ids on every row with the same VAT number. A finalise prompt, shown only with
 * auto-submission, decides whether and how ProcessImportsViewModel handles the rows. The return
 * value tells the caller whether new clients were created.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Imports;
using SolneTra.Import.Csv.ViewModels;
using System.ComponentModel.Composition;
using System.Linq;

namespace SolneTra.Import.Csv
{
    [Export(typeof(IVatImportBulkService))]
    internal class VatImportBulkService : IVatImportBulkService
    {
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly IDomainService domainService;

        [ImportingConstructor]
        public VatImportBulkService(IMessagingService messagingService, IDataRepository dataRepository, IDomainService domainService)
        {
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.domainService = domainService;
        }

        public string Name => "CSV File";

        public string IconKind => "FileDocument";

        public bool Import()
        {
            bool newClients = false;

            var importViewModel = new BulkVatImportContainerViewModel(messagingService, dataRepository);
            var result = messagingService.DisplayDialog(importViewModel);
            // Comparing with true treats both null and false as a cancelled wizard, so nothing is
            // imported and false is returned.
            if (result == true)
            {
                // The new-client dialog is shown only when there is at least one unmatched row and
                // the user ticked CreateNewClients. Otherwise unmatched rows keep ClientId -1 and
                // pass straight to processing.
                if (importViewModel.RowsToImport.Any(x => x.ClientId == -1) && importViewModel.CreateNewClients)
                {
                    var newClientsViewModel = new NewClientListViewModel(dataRepository, messagingService, importViewModel.RowsToImport.Where(x => x.ClientId == -1));
                    result = messagingService.DisplayDialog(newClientsViewModel);
                    if (result == true)
                    {
                        // This is set as soon as the dialog is confirmed, even if it listed no new
                        // clients.
                        newClients = true;
                        // Every row with a new client's VAT number receives its id.
                        foreach (var client in  newClientsViewModel.NewClients)
                            foreach (var row in importViewModel.RowsToImport.Where(x => x.VatNumber == client.VatNumber))
                                row.ClientId = client.ClientId;
                    }
                }
                var response = DialogResponse.SubmitImmediately;
                // When auto-submission is on, cancelling the finalise dialog stops the process and
                // finalising later finalises without submitting; without auto-submission the rows
                // are processed with no prompt.
                if (importViewModel.DoAutoSubmission)
                    response = messagingService.ShowFinalisePeriodDialog(true);
                // The last argument is true only for DeferSubmission. The default
                // SubmitImmediately therefore processes rows without deferring.
                if (response != DialogResponse.Cancel)
                    messagingService.DisplayDialog(new ProcessImportsViewModel(importViewModel.RowsToImport, messagingService, dataRepository, domainService, importViewModel.DoAutoSubmission, response == DialogResponse.DeferSubmission));
            }

            // The result is false when new clients were not created, including every cancelled
            // path.
            return newClients;
        }
    }
}
