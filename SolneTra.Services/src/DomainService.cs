namespace SolneTra.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Common.UI.Events;
    using Domain;
    using Domain.Exceptions;
    using Domain.Helpers;
    using Domain.Interfaces;
    using Domain.Interfaces.Services;
    using Domain.Models;
    using Hmrc.Domain.Exceptions;
    using Hmrc.Domain.Interfaces;
    using Hmrc.Domain.Models.VAT;
    using JsonConverters;
    using Newtonsoft.Json;
    using SubmissionObjects;

    /// <summary>
    /// Our domain service provided to each view model/module that handles updates, submissions and data retrieval coordination
    /// between persistance and any online services
    /// </summary>
    [Export(typeof(IDomainService))]
    public class DomainService : IDomainService
    {
        private readonly IDataRepository dataRepository;
        private readonly IVatApi vatApi;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger logger;
        private readonly ILicenceService licenceService;
        private readonly IPermissionService permissionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainService"/> class.
        /// </summary>
        /// <param name="dataRepository">The data repository.</param>
        /// <param name="vatApi">The vat API.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="licenceService">The licence service.</param>
        /// <param name="permissionService">The permission service.</param>
        [ImportingConstructor]
        public DomainService(IDataRepository dataRepository, IVatApi vatApi,  IEventAggregator eventAggregator, ILogger logger, ILicenceService licenceService, IPermissionService permissionService)
        {
            this.vatApi = vatApi;
            this.dataRepository = dataRepository;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            this.licenceService = licenceService;
            this.permissionService = permissionService;

            // This replaces the injected API. Every call made by this instance, including sync and
            // submission, then goes to the demo API while evaluation mode is on.
            if (this.dataRepository.Settings.IsRunningEvaluationMode)
            {
                // we want an evaluation to always work - so we use a demo api
                this.vatApi = IoC.Get<IVatApi>("IVatApiDemo");
            }

            // The marker file is looked up relative to the current working directory, so the
            // result depends on where the application was started from.
            if (File.Exists("allowdataentry.mode"))
            {
                this.IsDataEntryReadOnly = false;
            }

            // This sets TLS 1.2 for the whole process, not just this service. Because it is an
            // assignment, it replaces any other protocols enabled earlier, and every later HTTP
            // call in the application is affected.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Data entry stays read-only unless the marker file was found at construction; the value
        /// is never changed afterwards.
        /// </summary>
        public bool IsDataEntryReadOnly { get; private set; } = true;

        /// <summary>
        /// Finalises the vat period asynchronous.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns></returns>
        public async Task<int> FinaliseVatPeriodAsync(VatUpdatePeriodEntity period)
        {
            this.logger.ProcedureInitiated();

            var submission = default(SubmissionEntity);

            if (period != null)
            {
                var vatPeriod = default(HmrcVatPeriod);

                // This stays null in summary mode, because only transaction mode loads
                // transactions. It is passed on as it is to the period-id updates below.
                IEnumerable<VatTransactionEntity> items = null;

                try
                {
                    if (period.DataEntryMode == PeriodDataEntryMode.Transaction)
                    {
                        items = await this.dataRepository.VAT.GetAllAvailableVatTransactionAsync(period.ClientId, period.PeriodEnd);
                        vatPeriod = new HmrcVatPeriod(period.HmrcPeriodId, items);
                    }
                    else
                    {
                        var summary = await this.dataRepository.VAT.GetVatSummaryAsync(period.Id);
                        vatPeriod = new HmrcVatPeriod(period.HmrcPeriodId, summary);
                    }

                    // The request JSON is built now and stored with the submission, so later edits
                    // to the transactions do not change what is sent. DecimalFormatConverter
                    // controls how the amounts are written.
                    var submissionEntity = new SubmissionEntity
                    {
                        ClientId = period.ClientId,
                        SubmissionType = SubmissionType.VatPeriod,
                        RelatedEntityId = period.Id,
                        Description = "VAT Period (" + period.PeriodStart.ToShortDateString() + " to " + period.PeriodEnd.ToShortDateString() + ")",
                        Request = JsonConvert.SerializeObject(vatPeriod, Formatting.Indented, new DecimalFormatConverter()),
                        Status = SubmissionStatus.None,
                        DateCreated = DateTime.Now
                    };

                    // save submission to db

                    submission = await this.dataRepository.Submissions.InsertSubmissionAsync(submissionEntity);

                    // mark transactions with a period id so we know what was submitted

                    await this.dataRepository.VAT.UpdateVatTransactionsWithPeriodIdAsync(items, period.Id);

                    // update the period
                    period.Status = PeriodStatus.Finalised;

                    await this.dataRepository.VAT.UpdateVatPeriodStatusAsync(period.Id, period.Status);
                }
                catch (Exception ex)
                {
                    // The rollback below undoes the three writes in reverse order and leaves the
                    // period as if it had never been finalised. Errors are logged and not
                    // rethrown, so the caller only sees a return value of 0.
                    this.logger.Error(ex);

                    period.Status = PeriodStatus.None;

                    // reset the period status
                    await this.dataRepository.VAT.UpdateVatPeriodStatusAsync(period.Id, period.Status);

                    // clear any transactions update ids
                    await this.dataRepository.VAT.UpdateVatTransactionsWithPeriodIdAsync(items, null);

                    // The submission is null when the insert itself failed or was never reached,
                    // and then there is nothing to delete.
                    if (submission != null)
                    {
                        // remove the submission
                        await this.dataRepository.Submissions.DeleteSubmissionAsync(submission);
                        submission = null;
                    }
                }
            }

            // Zero means no submission exists. This happens when period is null or when any step
            // failed and was rolled back.
            return submission == null ? 0 : submission.Id;
        }

        /// <summary>
        /// Submits the pending submissions.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="AggregateException"></exception>
        public async Task SubmitPendingSubmissionsAsync(IEnumerable<SubmissionEntity> submissions)
        {
            this.logger.ProcedureInitiated();

            var exceptions = new List<Exception>();
            var isFatal = false;

            ISubmissionObject submissionObject = default(ISubmissionObject);
            ModuleType moduleType = ModuleType.VAT;

            // check licence comes first so that the user is informed a submission failed due to licence

            var result = await this.licenceService.CanFulfilSubmissionRequestsAsync(submissions.Select(x=>x.ClientId), LicenceType.VAT);

            if (result.CanFulfilRequest)
            {
                foreach (var s in submissions)
                {
                    try
                    {
                        // The licence type is chosen per submission and is then used to mark
                        // licence usage for that client.
                        var licenceType = default(LicenceType);
                        
                        // setup submission request
                        if (s.SubmissionType == SubmissionType.VatPeriod)
                        {
                            submissionObject = new VatPeriodSubmissionObject(this.dataRepository, this.vatApi, logger);
                            moduleType = ModuleType.VAT;
                            licenceType = LicenceType.VAT;
                        }
                        else
                        {
                            // Unsupported types fall into the general catch and are marked Rejected.
                            // The reset below only handles VatPeriod, so nothing else is rolled
                            // back for them.
                            throw new NotSupportedException();
                        }

                        // send to hmrc
                        await submissionObject.SubmitPendingSubmissionAsync(s);
                        
                        // The submission object sets the status, and only Accepted triggers the
                        // accepted-period updates. Any other status that is not Rejected leaves the
                        // period as it is.
                        if (s.Status == SubmissionStatus.Accepted)
                        {
                            // update UI with submission update
                            await this.eventAggregator.PublishOnUIThreadAsync(
                                new UpdatePeriodStatusChangedEvent(
                                    moduleType,
                                    s.RelatedEntityId,
                                    null,
                                    PeriodStatus.Accepted,
                                    "F",
                                    DateTime.Now));

                            // update licence usage
                            await this.licenceService.SetLicenceItemAsUsedAsync(s.ClientId, licenceType);

                            if (moduleType == ModuleType.VAT)
                            {
                                // update vat period and initiate download of receipt
                                await this.dataRepository.VAT.UpdateVatPeriodObligationAsAcceptedAsync(s.RelatedEntityId);
                            }
                            else
                            {
                                throw new NotSupportedException();
                            }

                            // In evaluation mode the obligations are re-synced right away, with
                            // forceSync set so the day interval is bypassed.
                            if (this.dataRepository.Settings.IsRunningEvaluationMode)
                            {
                                // as we're in evaluation mode attempt a data sync from HMRC
                                await this.CheckObligationPeriodsAsync(s.ClientId, true, false, false);
                            }
                        }
                    }

                    catch (HmrcApiException ex)
                    {
                        s.Status = SubmissionStatus.Rejected;
                        this.logger.Error(ex);
                        exceptions.Add(ex);

                        // we can leave the loop if this is fatal (no point wasting time): the
                        // status reset below still runs for this submission, and the submissions
                        // that follow are not attempted.
                        isFatal = ex.IsFatal;
                    }
                    catch (Exception ex)
                    {
                        s.Status = SubmissionStatus.Rejected;
                        this.logger.Error(ex);
                        exceptions.Add(ex);
                    }

                    // update period to default status if submission failed
                    if (s.Status == SubmissionStatus.Rejected)
                    {
                        if (s.SubmissionType == SubmissionType.VatPeriod)
                        {
                            // A failed period goes back to None, and its transactions lose the
                            // period id, so the period can be finalised again.
                            await this.dataRepository.VAT.UpdateVatPeriodStatusAsync(s.RelatedEntityId, PeriodStatus.None);
                            await this.dataRepository.VAT.RemoveVatTransactionsPeriodIdAsync(s.RelatedEntityId);

                            // remove from UI
                            await this.eventAggregator.PublishOnUIThreadAsync(
                                new UpdatePeriodStatusChangedEvent(
                                    ModuleType.VAT,
                                    s.RelatedEntityId,
                                    null,
                                    PeriodStatus.None));
                        }
                    }

                    if (isFatal)
                    {
                        break;
                    }
                }

                // if a least one failed then we should let the user know
                if (exceptions.Any())
                {
                    // show aggregate of all exceptions
                    throw new AggregateException(exceptions);
                }
            }
            else
            {
                // Users who are allowed to create licences get InvalidLicenceException. Everyone
                // else gets InvalidOperationException with the same reason.
                if (this.permissionService.HasPermission(SolneTraPermission.CanAccessLicenceSettings))
                {
                    throw new InvalidLicenceException(result.FailedReason);
                }

                throw new InvalidOperationException(result.FailedReason);
            }
        }

        /// <summary>
        /// Resets the pending submission.
        /// </summary>
        /// <param name="submission">The submission.</param>
        /// <returns></returns>
        public async Task ResetPendingSubmissionAsync(SubmissionEntity submission)
        {
            this.logger.ProcedureInitiated();

            if (submission != null)
            {
                // update parent status to default
                if (submission.SubmissionType == SubmissionType.VatPeriod)
                {
                    this.logger.Info($"Remove status for VAT period {submission.RelatedEntityId}");
                    // The period is reset before the submission is deleted, so a failure partway
                    // through leaves the submission in place for another reset attempt.
                    await this.dataRepository.VAT.UpdateVatPeriodStatusAsync(submission.RelatedEntityId, PeriodStatus.None);

                    this.logger.Info("Remove the update id from transaction records");
                    await this.dataRepository.VAT.RemoveVatTransactionsPeriodIdAsync(submission.RelatedEntityId);
                }

                // remove submission
                this.logger.Info($"Delete submission {submission.Id}");
                // The submission is deleted for every type, but only VatPeriod submissions have
                // their period and transactions reset.
                await dataRepository.Submissions.DeleteSubmissionAsync(submission);
            }
            else
            {
                this.logger.Info("Submission is null");
            }
        }

        #region Hmrc Sync

        /// <summary>
        /// Checks the obligation periods.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="forceSync">if set to <c>true</c> [force synchronize].</param>
        /// <param name="fullSearch">if set to <c>true</c> [full search]. This is set to true when called after add client view</param>
        /// <param name="ensureIsAuthorised"></param>
        /// <returns></returns>
        public async Task CheckObligationPeriodsAsync(int clientId, bool forceSync, bool fullSearch, bool ensureIsAuthorised)
        {
            this.logger.ProcedureInitiated($"ClientId={clientId}, ForceSync={forceSync}, FullSearch={fullSearch}");

            var doLookUp = true;

            // Unless forced, the lookup runs only when the configured number of days has passed
            // since the last obligation sync.
            if (!forceSync)
            {
                // determine if we need to check for new details
                doLookUp =
                    await this.DoHmrcSyncCheckAsync(clientId, ModuleType.VAT, ClientHmrcSyncType.VatUpdatePeriod);
            }

            this.logger.Info($"doLookUp = {doLookUp}");

            if (doLookUp)
            {
                // get client
                var client = await this.dataRepository.Clients.GetBusinessClientAsync(clientId);
                this.logger.Info("CheckObligationPeriodsAsync 1");

                // Without a VAT number the authority is not called and the last sync time is not
                // updated, so the check runs again next time.
                if (String.IsNullOrEmpty(client.VATNumber))
                {
                    this.logger.Warn("VAT obligation check skipped as no valid VAT number");
                }
                else
                {
                    // CHECK FOR VAT OBLIGATION PERIODS
                    var obligations = await this.vatApi.RetrieveVatObligationsAsync(client, fullSearch, ensureIsAuthorised);
                    this.logger.Info("CheckObligationPeriodsAsync 2");

                    // An empty or null result still updates the last sync time below, so the next
                    // check waits the full interval.
                    if (obligations != null && obligations.Any())
                    {
                        // add missing data
                        this.logger.Info("CheckObligationPeriodsAsync 3");

                        foreach (var o in obligations)
                        {
                            // search for period using period id and dates - return existing record if we have it
                            
                            var exists = await
                                this.dataRepository.VAT.GetVatPeriodForObligationAsync(clientId, o.PeriodKey, o.Start,
                                    o.End);

                            // An existing period is matched on period key and dates together. A
                            // match is updated in place, and anything else is inserted as a new
                            // period with status None.
                            if (exists != null)
                            {
                                // update with new details
                                await
                                    this.dataRepository.VAT.UpdateVatPeriodObligationDetailsAsync(exists.Id, o.PeriodKey,
                                        o.Due,
                                        o.Received, o.Status);
                            }
                            else
                            {
                                // add new period
                                var vatPeriod = new VatUpdatePeriodEntity
                                {
                                    ClientId = clientId,
                                    DueDate = o.Due,
                                    HmrcPeriodId = o.PeriodKey,
                                    HmrcStatus = o.Status,
                                    PeriodEnd = o.End,
                                    PeriodStart = o.Start,
                                    Status = PeriodStatus.None,
                                    LastHmrcSync = DateTime.Now,
                                    ReceivedDate = o.Received
                                };

                                // insert
                                await this.dataRepository.VAT.AddVatPeriodAsync(vatPeriod);
                            }
                        }
                    }

                    // update last sync
                    this.logger.Info("CheckObligationPeriodsAsync 4");

                    // The sync time is recorded only after all obligations have been saved. An
                    // exception partway through leaves the old time, so the next call retries.
                    await this.dataRepository.UpdateLastHmrcSync(clientId, ModuleType.VAT, ClientHmrcSyncType.VatUpdatePeriod);
                }
            }
        }

        /// <summary>
        /// Checks the liabilities.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="forceSync">if set to <c>true</c> [force synchronize].</param>
        /// <param name="fullSearch">if set to <c>true</c> [full search] - full looks for from a set year</param>
        /// <returns></returns>
        public async Task CheckLiabilitiesAsync(int clientId, bool forceSync, bool fullSearch)
        {
            this.logger.ProcedureInitiated($"ClientId={clientId}");

            var doLookUp = true;

            if (!forceSync)
            {
                // determine if we need to check for new details
                doLookUp =
                    await this.DoHmrcSyncCheckAsync(clientId, ModuleType.VAT, ClientHmrcSyncType.VatLiabilities);
            }

            if (doLookUp)
            {
                // get client
                var client = await this.dataRepository.Clients.GetBusinessClientAsync(clientId);

                if (String.IsNullOrEmpty(client.VATNumber))
                {
                    this.logger.Warn("VAT liability check skipped as no valid VAT number");
                }
                else
                {
                    // CHECK FOR VAT LIABILITIES
                    var liabilities = await this.vatApi.RetrieveVatLiabilitiesAsync(client, fullSearch);

                    // Only non-empty results are saved, but the sync time below is recorded either
                    // way.
                    if (liabilities != null && liabilities.Any())
                    {
                        // add missing data
                        await this.dataRepository.SaveLiabilitiesAsync(liabilities.Select(x => new LiabilityEntity
                        {
                            ClientId = clientId,
                            Due = x.Due,
                            From = x.TaxPeriod.From,
                            To = x.TaxPeriod.To,
                            LiabilityType = LiabilityType.VAT,
                            OriginalAmount = x.OriginalAmount,
                            OutstandingAmount = x.OutstandingAmount
                        }));
                    }

                    await this.dataRepository.UpdateLastHmrcSync(clientId, ModuleType.VAT, ClientHmrcSyncType.VatLiabilities);
                }
            }
        }

        /// <summary>
        /// Checks the payments.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="forceSync">if set to <c>true</c> [force synchronize].</param>
        /// <param name="fullSearch">if set to <c>true</c> [full search].</param>
        /// <returns></returns>
        public async Task CheckPaymentsAsync(int clientId, bool forceSync, bool fullSearch)
        {
            this.logger.ProcedureInitiated($"ClientId={clientId}, forceSync={forceSync}, fullSearch={fullSearch}");

            var doLookUp = true;

            if (!forceSync)
            {
                // determine if we need to check for new details
                doLookUp =
                    await this.DoHmrcSyncCheckAsync(clientId, ModuleType.VAT, ClientHmrcSyncType.VatPayments);
            }

            if (doLookUp)
            {
                // get client
                var client = await this.dataRepository.Clients.GetBusinessClientAsync(clientId);

                if (String.IsNullOrEmpty(client.VATNumber))
                {
                    this.logger.Warn("VAT payment check skipped as no valid VAT number");
                }
                else
                {
                    // CHECK FOR VAT PAYMENTS
                    var payments = await this.vatApi.RetrieveVatPaymentsAsync(client, fullSearch);

                    // Only non-empty results are saved, but the sync time below is recorded either
                    // way.
                    if (payments != null && payments.Any())
                    {
                        // add missing data
                        await this.dataRepository.SavePaymentsAsync(payments.Select(x => new PaymentEntity
                        {
                            ClientId = clientId,
                            Amount = x.Amount,
                            PaymentType = PaymentType.VAT,
                            Received = x.Received
                        }));
                    }

                    // update last sync
                    await this.dataRepository.UpdateLastHmrcSync(clientId, ModuleType.VAT, ClientHmrcSyncType.VatPayments);
                }
            }
        }

        /// <summary>
        /// Checks for VAT return details on a submitted VAT period
        /// </summary>
        /// <param name="updatePeriod">The update period.</param>
        /// <returns></returns>
        public async Task CheckHMRCForVatReturnDetailsAsync(VatUpdatePeriodEntity updatePeriod)
        {
            if (updatePeriod != null)
            {
                // Any failure here is swallowed, so the caller is never told that the fetch did
                // not happen.
                try
                {
                    // ensure that we have a status of "F" for Submitted
                    var client = await this.dataRepository.Clients.GetBusinessClientAsync(updatePeriod.ClientId);

                    // Return figures are fetched only for a client with a VAT number, a period
                    // key, an authority status of "F" in any case, and a local status of None.
                    if (client != null && !string.IsNullOrEmpty(client.VATNumber) && !string.IsNullOrEmpty(updatePeriod.HmrcStatus) &&
                        updatePeriod.HmrcStatus.ToUpper() == "F" && !string.IsNullOrEmpty(updatePeriod.HmrcPeriodId) &&
                        updatePeriod.Status == PeriodStatus.None)
                    {
                        // see if we have a submission for this period
                        var vatReturnDetails = await this.dataRepository.VAT.GetVatSummaryAsync(updatePeriod.Id);

                        // Figures held locally are never overwritten. The authority is asked only
                        // when no summary exists yet for this period.
                        if (vatReturnDetails == null)
                        {
                            var returnPeriod = await this.vatApi.ViewVATReturnAsync(client, updatePeriod.HmrcPeriodId);

                            if (returnPeriod != null)
                            {
                                // add the submission
                                await
                                    this.dataRepository.VAT.UpdateVatSummaryAsync(new VatSummaryEntity
                                    {
                                        NetVatDue = returnPeriod.NetVatDue,
                                        VatPeriodId = updatePeriod.Id,
                                        TotalAcquisitionsExVAT = returnPeriod.TotalAcquisitionsExVAT,
                                        TotalValueGoodsSuppliedExVAT = returnPeriod.TotalValueGoodsSuppliedExVAT,
                                        TotalValuePurchasesExVAT = returnPeriod.TotalValuePurchasesExVAT,
                                        TotalValueSalesExVAT = returnPeriod.TotalValueSalesExVAT,
                                        TotalVatDue = returnPeriod.TotalVatDue,
                                        VatDueAcquisitions = returnPeriod.VatDueAcquisitions,
                                        VatDueSales = returnPeriod.VatDueSales,
                                        VatReclaimedCurrPeriod = returnPeriod.VatReclaimedCurrPeriod
                                    });
                            }
                        }
                    }
                }
                catch
                {
                    // do not look further as we can attempt to ensure this on reload of the client
                }
            }

            return;
        }

        /// <summary>
        /// Determine if we need to do a sync
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="moduleType">Type of the module.</param>
        /// <param name="syncType">Type of the synchronize.</param>
        /// <returns></returns>
        private async Task<bool> DoHmrcSyncCheckAsync(int clientId, ModuleType moduleType, ClientHmrcSyncType syncType)
        {
            var getLastHmrcSync = await this.dataRepository.GetLastHmrcSyncAsync(clientId, moduleType, syncType);

            if (getLastHmrcSync != null)
            {
                // The last sync time is cut to midnight before the interval is added, so the check
                // works in whole days. For example, a last sync at 10 March 15:00 with
                // PeriodHmrcSyncDays = 7 gives 17 March 00:00, and a sync becomes due from just
                // after that midnight. It does not wait until 15:00.
                var lastCheckDate =
                    new DateTime(getLastHmrcSync.Value.Year, getLastHmrcSync.Value.Month, getLastHmrcSync.Value.Day).AddDays(dataRepository.Settings.PeriodHmrcSyncDays);

                // current date is past the last check date
                return DateTime.Now > lastCheckDate;
            }

            // No recorded sync for this client, module and type means the data has never been
            // pulled, so a lookup is always due.
            return true;
        }

        #endregion
    }
}
