/*
 * Submits one pending VAT period submission for a business client through the VAT API and, on
 * acceptance, marks the submission and its related VAT period as accepted. In evaluation mode the
 * constructor replaces the injected API with the one registered under "IVatApiDemo" in the IoC
 * container.
 */
using Caliburn.Micro;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Services.SubmissionObjects
{
    internal class VatPeriodSubmissionObject : ISubmissionObject
    {
        private readonly IDataRepository dataRepository;
        private readonly IVatApi vatApi;
        private readonly ILogger logger;

        public VatPeriodSubmissionObject(IDataRepository dataRepository, IVatApi vatApi, ILogger logger)
        {
            this.vatApi = vatApi;
            this.dataRepository = dataRepository;
            this.logger = logger;
            if (dataRepository.Settings.IsRunningEvaluationMode == true)
            {
                this.vatApi = IoC.Get<IVatApi>("IVatApiDemo");
            }
            logger.Info("Processing VAT Period submission");
        }



        public async Task SubmitPendingSubmissionAsync(SubmissionEntity submission)
        {
            BusinessEntity client = await dataRepository.Clients.GetBusinessClientAsync(submission.ClientId);
            // If no business client is found, the submission is skipped without logging or error.
            if (client != null)
            {
                SubmissionStatus status = await vatApi.SubmitVatDetailsForPeriodAsync(client, submission.Id);
                logger.Info(string.Format("Status returned from API call = {0}", status));
                // Other statuses change nothing. On acceptance only the in-memory submission
                // status is set here, and this method does not save the submission itself.
                if (status == SubmissionStatus.Accepted)
                {
                    submission.Status = status;
                    await dataRepository.VAT.UpdateVatPeriodStatusAsync(submission.RelatedEntityId, PeriodStatus.Accepted);
                }
            }
        }
    }
}
