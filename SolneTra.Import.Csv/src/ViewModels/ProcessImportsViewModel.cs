/*
 * Runs once when the screen initialises. Rows carrying errors are offered in
 * RowImportErrorsViewModel, and declining there closes this screen with false before anything is
 * saved. Otherwise a history record is saved first to obtain its Id. Each error-free row is then
 * imported in turn and linked to that history with its period's resulting status, and the history
 * is saved again with the accepted and rejected counts. A failing row is counted as rejected and
 * its message collected while the remaining rows carry on; errors outside the row loop are shown
 * through the messaging service.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Import.Csv.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Import.Csv.ViewModels
{
    /// <summary>
    /// Saves each imported row as its client's period summary (finalising it when doAutoSubmission
    /// is set, and submitting it unless deferSubmission is set) and records the run in the bulk
    /// import history. Rows with errors are listed first and skipped.
    /// </summary>
    internal class ProcessImportsViewModel : Screen
    {
        private readonly List<ImportPeriodData> rows;
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly IDomainService domainService;
        /// <summary>
        /// doAutoSubmission decides whether a saved row's period is finalised. deferSubmission
        /// matters only when doAutoSubmission is set, and then keeps the finalised submission
        /// unsent.
        /// </summary>
        private readonly bool doAutoSubmission;
        private readonly bool deferSubmission;
        private ImportPeriodData selectedRow;
        private string successMessage;
        private string failedMessage;

        public ProcessImportsViewModel(IEnumerable<ImportPeriodData> rows, IMessagingService messagingService, IDataRepository dataRepository, IDomainService domainService, bool doAutoSubmission, bool deferSubmission)
        {
            this.rows = rows.ToList();
            this.messagingService = messagingService;
            this.dataRepository = dataRepository;
            this.domainService = domainService;
            this.doAutoSubmission = doAutoSubmission;
            this.deferSubmission = deferSubmission;
        }

        public ImportPeriodData SelectedRow
        {
            get => selectedRow;
            set { selectedRow = value; NotifyOfPropertyChange(() => SelectedRow); }
        }

        public string SuccessMessage
        {
            get => successMessage;
            set { successMessage = value; NotifyOfPropertyChange(() => SuccessMessage); }
        }

        public string FailedMessage
        {
            get => failedMessage;
            set { failedMessage = value; NotifyOfPropertyChange(() => FailedMessage); }
        }

        protected override async void OnInitialize()
        {
            // OnInitialize is async void, so ProcessAsync catches its own exceptions rather than
            // letting them escape here.
            await ProcessAsync();
        }

        internal async Task ProcessAsync()
        {
            try
            {
                var rowsWithErrors = rows.Where(x => x.Errors.Any()).ToList();
                if (rowsWithErrors.Any() && messagingService.DisplayDialog(new RowImportErrorsViewModel(rowsWithErrors)) != true)
                {
                    Cancel();
                    return;
                }

                // Saved before the loop with TotalRows and TotalRowsIgnored so that history.Id
                // exists for each ImportItemDetailEntity. TotalAccepted and TotalRejected are
                // filled in during the loop.
                var history = await dataRepository.VAT.SaveBulkImportHistoryAsync(new BulkImportHistoryEntity
                {
                    UserId = dataRepository.Users.LoggedInUser.Id,
                    ImportType = ImportType.VAT,
                    ImportDate = DateTime.Now,
                    TotalRows = rows.Count,
                    TotalRowsIgnored = rowsWithErrors.Count,
                    ImportStatus = ImportStatus.Completed
                });
                var failures = new List<string>();
                // Except removes the very objects listed as erroneous, so with 10 rows of which 2
                // have errors, 8 are tried.
                foreach (var row in rows.Except(rowsWithErrors))
                {
                    // Shows which row is currently being imported.
                    SelectedRow = row;
                    try
                    {
                        var period = await ImportRowAsync(row);
                        await dataRepository.VAT.SaveImportItemDetailAsync(new ImportItemDetailEntity { BulkImportHistoryId = history.Id, ClientId = row.ClientId, PeriodId = period.Id, PeriodStatus = period.Status });
                        history.TotalAccepted++;
                    }
                    catch (Exception ex)
                    {
                        // Gives, for example, 'Row 7 (GB123456789): The VAT period has already
                        // been finalised'.
                        failures.Add($"Row {row.RowIndex} ({row.VatNumber}): {ex.Message}");
                        history.TotalRejected++;
                    }
                }
                // This second save stores the counts gathered in the loop on the same history
                // record.
                await dataRepository.VAT.SaveBulkImportHistoryAsync(history);
                await dataRepository.VAT.AddImportUsageAsync(ImportProcess.CSVBulk);

                // Accepted rows are counted against all rows, ignored ones included, so 8 accepted
                // out of 10 rows reads '8 of 10 periods imported'.
                SuccessMessage = $"{history.TotalAccepted} of {rows.Count} periods imported";
                FailedMessage = string.Join(Environment.NewLine, failures);
            }
            catch (Exception ex)
            {
                messagingService.DisplayException(ex);
            }
        }

        /// <summary>
        /// A period missing locally is looked for again after syncing the client's obligations.
        /// </summary>
        private async Task<VatUpdatePeriodEntity> ImportRowAsync(ImportPeriodData row)
        {
            // -1 is the ClientId an ImportPeriodData keeps when its VAT number matched no client.
            if (row.ClientId == -1)
                throw new InvalidOperationException("The VAT number matches no client");
            var period = await dataRepository.VAT.GetUpdatePeriodFromEndDateAsync(row.ClientId, row.PeriodEnd);
            if (period == null)
            {
                // The obligation sync runs only after a local lookup miss. A second miss after the
                // sync fails the row, naming the period end in short date form.
                await domainService.CheckObligationPeriodsAsync(row.ClientId, true, false, true);
                period = await dataRepository.VAT.GetUpdatePeriodFromEndDateAsync(row.ClientId, row.PeriodEnd)
                    ?? throw new InvalidOperationException($"No VAT period ends on {row.PeriodEnd:d}");
            }
            // Any status other than None counts as already finalised, and the row fails before
            // anything is written.
            if (period.Status != PeriodStatus.None)
                throw new InvalidOperationException("The VAT period has already been finalised");

            var summary = new VatSummaryEntity
            {
                VatPeriodId = period.Id,
                VatDueSales = row.Box1,
                VatDueAcquisitions = row.Box2,
                TotalVatDue = row.Box3,
                VatReclaimedCurrPeriod = row.Box4,
                NetVatDue = row.Box5,
                TotalValueSalesExVAT = row.Box6,
                TotalValuePurchasesExVAT = row.Box7,
                TotalValueGoodsSuppliedExVAT = row.Box8,
                TotalAcquisitionsExVAT = row.Box9
            };
            // All validation messages are joined with spaces into one exception, so they all
            // appear in the row's failure line.
            var validation = summary.Validate();
            if (validation.Any())
                throw new InvalidOperationException(string.Join(" ", validation));

            await dataRepository.VAT.UpdateVatSummaryAsync(summary);
            // Box 5 becomes the period's liability.
            await dataRepository.VAT.UpdatePeriodLiabilityAsync(period.Id, summary.NetVatDue);
            if (doAutoSubmission)
            {
                var submission = await dataRepository.Submissions.GetSubmissionAsync(await domainService.FinaliseVatPeriodAsync(period))
                    ?? throw new InvalidOperationException("Failed to finalise the VAT period");
                if (!deferSubmission)
                    await domainService.SubmitPendingSubmissionsAsync(new List<SubmissionEntity> { submission });
                // Reloaded so that the returned status, which is stored in the import item detail,
                // reflects the finalisation. Without auto submission the period is returned as
                // found, with status None.
                period = await dataRepository.VAT.GetUpdatePeriodAsync(period.Id);
            }
            return period;
        }

        public void Cancel()
        {
            if (Parent is Screen screen)
                screen.TryClose(false);
        }
    }
}
