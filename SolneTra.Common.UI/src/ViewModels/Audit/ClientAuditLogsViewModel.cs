/*
 * Lists the audit trail entries of one client, lets the user filter them to a single entity and
 * step through them while a details pane shows the selected entry. ClientId must be set before
 * Initialise. Initialise loads the entries on a thread-pool task into the default WPF collection
 * view, attaches GridFilter and then makes the first item current. Selecting an entry pushes it
 * into the Details view model, whose Next and Previous call back into MoveNext and MovePrevious
 * here. FilterOnEntity and ClearFilter change the two filter fields, re-run the view's filter and
 * notify the Can guards, so at most one of those two actions is enabled at a time.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Data;

using Caliburn.Micro;

using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.ViewModels.Audit
{
    [Export(typeof(ClientAuditLogsViewModel))]
    public class ClientAuditLogsViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        /// <summary>
        /// Backing field for SelectedUserAuditTrailLog.
        /// </summary>
        private UserAuditTrailLog userAuditTrailLog;
        /// <summary>
        /// Entity the list is restricted to; an Id of 0 with an empty name means no filter is
        /// active.
        /// </summary>
        private int filterEntityId;
        private string filterEntityName = string.Empty;

        [ImportingConstructor]
        public ClientAuditLogsViewModel(IDataRepository dataRepository, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            // The lambdas defer to MoveNext and MovePrevious, which read AuditTrailItems.Result
            // and so rely on the load having finished.
            Details = new AuditLogDetailsViewModel(dataRepository, messagingService, (() => { MoveNext(); }), (() => { MovePrevious(); }));
        }
        
        public int ClientId { get; set; }
        
        public void Initialise()
        {
            AuditTrailItems = new NotifyTaskCompletion<ICollectionView>(Task.Run(async () =>
            {
                return await GetUserAuditData(ClientId);
            }));

            // After the load, the first item is made current so the list has a selection, and
            // Refresh re-notifies all properties so bindings see the loaded result.
            AuditTrailItems.Task.ContinueWith(task =>
            {
                task.Result.MoveCurrentToFirst();
                Refresh();
            });
        }

        private async Task<ICollectionView> GetUserAuditData(int clientId)
        {
                        // GetDefaultView returns the default view for the returned collection;
                        // setting Filter makes the view ask GridFilter about each item.
                        var c =
                CollectionViewSource.GetDefaultView(await dataRepository.Clients.GetAuditLogsForClientAsync(clientId));
            c.Filter = GridFilter;
            return c;

        }

        #region Public Properties

        public NotifyTaskCompletion<ICollectionView> AuditTrailItems
        {
            get;
            set;
        }

        public UserAuditTrailLog SelectedUserAuditTrailLog
        {
            get
            {
                return userAuditTrailLog;
            }
            set
            {
                // A non-null entry reloads the details pane; null leaves the pane showing its last
                // entry.
                userAuditTrailLog = value;
                if (userAuditTrailLog != null)
                {
                    Details.Initlise(userAuditTrailLog);
                }
            }
        }
        
        public AuditLogDetailsViewModel Details
        {
            get;
            set;
        }

        public bool CanClearFilter
        {
            get
            {
                // Enabled only while an entity filter is active.
                return filterEntityId > 0;
            }
        }

        public bool CanFilterOnEntity
        {
            get
            {
                return filterEntityId == 0;
            }
        }

        #endregion

        public void MoveNext()
        {
            // Navigation wraps around. With three items and the third current, MoveNext moves
            // after the last item, so the first becomes current; MovePrevious from the first wraps
            // to the last the same way.
            AuditTrailItems.Result.MoveCurrentToNext();

            if (AuditTrailItems.Result.IsCurrentAfterLast)
            {
                AuditTrailItems.Result.MoveCurrentToFirst();
            }

        }
        
        public void MovePrevious()
        {
            AuditTrailItems.Result.MoveCurrentToPrevious();

            if (AuditTrailItems.Result.IsCurrentBeforeFirst)
            {
                AuditTrailItems.Result.MoveCurrentToLast();
            }
        }

        
        public void FilterOnEntity()
        {
            if (SelectedUserAuditTrailLog == null)
            {
                return;
            }

            filterEntityId = SelectedUserAuditTrailLog.EntityId;
            filterEntityName = SelectedUserAuditTrailLog.EntityName;
            // Re-runs GridFilter over every item using the new Id and name.
            AuditTrailItems.Result.Refresh();
            // Notifying AuditTrailItems makes bindings re-read the view, and the guard
            // notifications update which of the two filter buttons is enabled.
            NotifyOfPropertyChange(() => AuditTrailItems);
            NotifyOfPropertyChange(() => CanClearFilter);
            NotifyOfPropertyChange(() => CanFilterOnEntity);
        }

        public void ClearFilter()
        {
            filterEntityId = 0;
            filterEntityName = string.Empty;
            AuditTrailItems.Result.Refresh();
            NotifyOfPropertyChange(() => AuditTrailItems);
            NotifyOfPropertyChange(() => CanClearFilter);
            NotifyOfPropertyChange(() => CanFilterOnEntity);
        }

        /// <summary>
        /// Keeps an item when it is not a UserAuditTrailLog, when no filter is set (Id 0 or less,
        /// or an empty name), or when both EntityId and EntityName match. Example: with a filter of
        /// 12 and "A", an entry with 12 and "A" is kept, while one with 12 and "B" is hidden.
        /// </summary>
        public bool GridFilter(object obj)
        {
            var ts = obj as UserAuditTrailLog;

            return ts == null
                   || filterEntityId <= 0
                   || filterEntityName == string.Empty
                   || (ts.EntityId == filterEntityId && ts.EntityName == filterEntityName);
        }
    }
}
