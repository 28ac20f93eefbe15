/*
 * Shows the detail items of one audit trail entry and lets the owning list step to the next or
 * previous entry. Initlise stores the entry and then works on a thread-pool task. It starts
 * loading the entry's items from the repository, wraps that load in a NotifyTaskCompletion for
 * binding and refreshes every property. It then waits for the load and reports a failure through
 * the messaging service. Next and Previous only invoke the callbacks given at construction, so the
 * owner decides what moving means.
 */
using System;
using System.Threading.Tasks;

using Caliburn.Micro;

using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.ViewModels.Audit
{
    public class AuditLogDetailsViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;

        /// <summary>
        /// Callbacks supplied by the owner. Either may be null, and then Next or Previous does
        /// nothing.
        /// </summary>
        private readonly Action moveNext;
        private readonly Action movePrevious;

        public AuditLogDetailsViewModel(IDataRepository dataRepository, IMessagingService messagingService, Action moveNext, Action movePrevious)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.moveNext = moveNext;
            this.movePrevious = movePrevious;
        }

        public void Initlise(UserAuditTrailLog userAuditTrailLog)
        {
            Task.Run(async () =>
            {
                UserAuditTrailLog = userAuditTrailLog;
                Task<BindableCollection<AuditTrailLogItem>> load = null;

                if (userAuditTrailLog != null)
                {
                    // Reads the Id through the property set just above, which holds the same entry
                    // as the parameter.
                    load = GetData(UserAuditTrailLog.Id);
                    AuditTrailDetails = new NotifyTaskCompletion<BindableCollection<AuditTrailLogItem>>(load);
                }

                // Refresh raises change notification for all properties, so the view picks up the
                // new entry and the new AuditTrailDetails wrapper together.
                Refresh();

                // Wait for the load to finish so IsSuccessfullyCompleted and InnerException reflect
                // its outcome.
                if (load != null)
                {
                    try
                    {
                        // The exception is swallowed here; the failure is reported below through
                        // AuditTrailDetails, which wraps the same task.
                        await load;
                    }
                    catch (Exception)
                    {
                    }
                }
                // Reports the load's failure through the messaging service when the wrapper does
                // not mark it as successfully completed.
                if (!AuditTrailDetails.IsSuccessfullyCompleted)
                {
                    messagingService.DisplayException(AuditTrailDetails.InnerException);
                }
            });
        }
        public UserAuditTrailLog UserAuditTrailLog { get; private set; }

        private async Task<BindableCollection<AuditTrailLogItem>> GetData(int id)
        {
            // Wraps the repository result in a BindableCollection so the view can bind to it.
            return new BindableCollection<AuditTrailLogItem>(await dataRepository.Clients.GetAuditLogDetailsAsync(id));
        }
        
        public NotifyTaskCompletion<BindableCollection<AuditTrailLogItem>> AuditTrailDetails
        {
            get;
            set;
        }

        public void Previous()
        {
            movePrevious?.Invoke();
        }

        public void Next()
        {
            moveNext?.Invoke();
        }
    }
}
