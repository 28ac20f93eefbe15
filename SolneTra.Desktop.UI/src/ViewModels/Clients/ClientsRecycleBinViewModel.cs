/*
 * Lists soft-deleted clients and lets the user restore or permanently delete each one after a
 * Yes/No confirmation. Every activation reloads the list from the repository and wraps the load in
 * NotifyTaskCompletion, so the view can bind to it while it is pending. Restoring undoes the
 * deletion, removes the row and adds the reloaded client to the shared MainClientViewModel's list.
 * A permanent delete only removes the row once the hard delete has finished.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using SolneTra.Domain.Interfaces;
using SolneTra.Common.UI.Helpers;
using SolneTra.Domain.Models;
using SolneTra.Common.UI.Interfaces;

namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    [Export(typeof(ClientsRecycleBinViewModel))]
    internal class ClientsRecycleBinViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly ILogger logger;
        private readonly MainClientViewModel mainClientViewModel;

        /// <summary>
        /// This wrapper around the load task is replaced each time the screen activates.
        /// </summary>
        private NotifyTaskCompletion<BindableCollection<DeletedClientModel>> deletedClients;

        [ImportingConstructor]
        public ClientsRecycleBinViewModel(IDataRepository dataRepository, MainClientViewModel mainClientViewModel, IMessagingService messagingService, ILogger logger)
        {
            this.dataRepository = dataRepository;
            this.mainClientViewModel = mainClientViewModel;
            this.messagingService = messagingService;
            this.logger = logger;
        }

        protected override void OnActivate()
        {
            // A new load on each activation means the list reflects deletions made elsewhere since
            // the screen was last shown.
            DeletedClients = new NotifyTaskCompletion<BindableCollection<DeletedClientModel>>(GetDeletedClients());

            base.OnActivate();
        }

        public NotifyTaskCompletion<BindableCollection<DeletedClientModel>> DeletedClients
        {
            get { return deletedClients; }
            private set
            {
                deletedClients = value;
                NotifyOfPropertyChange(nameof(DeletedClients));
            }
        }

        public void Close()
        {
            // This closes the parent screen, passing false as the dialog result. When the parent
            // is not a Screen, nothing happens.
            if (Parent is Screen screen)
            {
                screen.TryClose(false);
            }
        }

        public async Task RestoreAsync(DeletedClientModel client)
        {
            if(client != null)
            {
                var response = messagingService.ShowMessage($"Are you sure you wish to restore the client '{client.DisplayName}'?", DialogType.Question, "Confirm restore");

                // Any answer other than Yes leaves the client deleted and the list unchanged.
                if (response == DialogResponse.Yes)
                {
                    // The order matters: the deletion is undone first, then the row is dropped
                    // from the bound collection, and only then is the client fetched again and
                    // handed to the main list.
                    await dataRepository.Clients.UndoDeletedClient(client.ClientId);

                    DeletedClients.Result.Remove(client);

                    // The client is read again after the undo, so the main list receives its
                    // restored state.
                    await mainClientViewModel.AddToClientListAsync(await dataRepository.Clients.GetClientAsync(client.ClientId), false);
                }
            }
            else
            {
                this.logger.Warn("The pass in DeletedClientModel object for RestoreAsync is null");
            }
        }

        public async Task DeleteAsync(DeletedClientModel client)
        {
            if (client != null)
            {
                var response = messagingService.ShowMessage($"Are you sure you wish to permanently delete the client '{client.DisplayName}'? Once deleted there will be no way to undo this action.", DialogType.Question, "Confirm permanent delete");

                if (response == DialogResponse.Yes)
                {
                    // The hard delete is awaited before the row is removed, so an exception from
                    // it leaves the row on screen.
                    await dataRepository.Clients.DeleteClientHardAsync(client.ClientId);

                    DeletedClients.Result.Remove(client);
                }
            }
            else
            {
                this.logger.Warn("The pass in DeletedClientModel object for RestoreAsync is null");
            }
        }

        private async Task<BindableCollection<DeletedClientModel>> GetDeletedClients()
        {
            try
            {
                // Any exception from the load is logged and swallowed, and null is returned in its
                // place, which makes DeletedClients.Result null.
                var clients = await dataRepository.Clients.GetDeletedClientsAsync();

                return new BindableCollection<DeletedClientModel>(clients);
            }
            catch (Exception exc)
            {
                this.logger.Error(exc);
            }

            return null;
        }
    }
}
