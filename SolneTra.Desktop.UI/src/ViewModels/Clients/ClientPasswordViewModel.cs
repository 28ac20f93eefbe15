/*
 * Asks for a client's password and closes its parent dialog with true only when the entered text
 * matches the stored password. OK checks the password supplied through IPasswordManager against
 * the repository. A mismatch shows a message and leaves the dialog open for another try, while
 * Cancel closes it with false.
 */
namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    using Caliburn.Micro;
    using System;
    using SolneTra.Common.UI.Interfaces;
    using SolneTra.Desktop.UI.Interfaces;
    using System.Threading.Tasks;
    using SolneTra.Domain.Interfaces;

    internal class ClientPasswordViewModel : Screen
    {
        private readonly int clientId;
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;

        public ClientPasswordViewModel(int clientId, IDataRepository dataRepository, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.clientId = clientId;
        }


        public async Task OK(IPasswordManager passwordManager)
        {
            try
            {
                // A null password manager does nothing.
                if (passwordManager != null)
                {
                    // The entered text is read from NewPassword and compared by the repository.
                    if (await dataRepository.Clients.DoesClientPasswordMatchAsync(clientId, passwordManager.NewPassword))
                    {
                        if (this.Parent != null)
                        {
                            ((Screen)this.Parent).TryClose(true);
                        }
                    }
                    else
                    {
                        messagingService.ShowMessage("The entered password is incorrect, please try again.", DialogType.Message);
                    }
                }
            }
            catch(Exception e)
            {
                // Repository failures are shown to the user, and the dialog stays open.
                messagingService.DisplayException(e);
            }
        }

        public void Cancel()
        {
            if (this.Parent != null)
            {
                ((Screen)this.Parent).TryClose(false);
            }
        }
    }
}
