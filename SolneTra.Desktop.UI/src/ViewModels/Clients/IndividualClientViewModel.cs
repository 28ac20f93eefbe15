/*
 * View model for creating or editing an individual client. Initialise loads an entity, or a new
 * one for null, and wraps its phone and email lists in contact view models that back an
 * edit-contacts dialog. OKAsync validates, deletes contacts flagged as deleted, saves, and closes
 * the parent screen. Other actions reset the stored HMRC token or change the password, then
 * refresh the guards and visibility flags that depend on them. Initialise must run before the
 * contact properties are used, since they stay null until then.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    class IndividualClientViewModel : Screen
    {
        #region Private Variables

        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private bool isContactsDialogOpen;
        private bool isNew;
        private string selectedTitle;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public IndividualClientViewModel(IDataRepository dataRepository, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;

            Titles = UIFunctions.GetTitleList();
            // Placeholder dialog model with no contact lists; Initialise replaces it once the
            // client's lists exist.
            ContactsViewModel = new EditContactsViewModel(null, null, messagingService, CloseDialog);

            Individual = new IndividualEntity();
        }

        /// <summary>
        /// Individual is set before SelectedTitle because the title setter writes into it; the
        /// contact dialog is rebuilt from the new wrappers' lists so it starts from this client's
        /// contacts.
        /// </summary>
        public void Initialise(IndividualEntity entity = null)
        {
            Individual = entity;

            if (Individual == null)
            {
                isNew = true;
                Individual = new IndividualEntity();
            }
            else
            {
                isNew = false;
            }

            SelectedTitle = Individual.Title;
            ClientImage = Functions.GetProfileImage(Individual);
            PhoneContacts = new ClientPhoneContactsViewModel(Individual.PhoneContacts);
            EmailContacts = new ClientEmailContactsViewModel(Individual.EmailContacts);
            ContactsViewModel = new EditContactsViewModel(
                EmailContacts.EmailContacts, PhoneContacts.PhoneContacts, messagingService, CloseDialog);
        }

        #endregion

        #region Public Properties

        public DrawingImage ClientImage { get; set; }

        public IndividualEntity Individual { get; private set; }

        public EditContactsViewModel ContactsViewModel { get; set; }

        public ClientPhoneContactsViewModel PhoneContacts { get; private set; }

        public ClientEmailContactsViewModel EmailContacts { get; private set; }

        public bool IsContactsDialogOpen
        {
            get => isContactsDialogOpen;

            set
            {
                if (isContactsDialogOpen != value)
                {
                    isContactsDialogOpen = value;
                    NotifyOfPropertyChange("IsContactsDialogOpen");
                }
            }
        }

        /// <summary>
        /// Writes the wrappers' current lists back onto the entity before returning it, so both
        /// Validate and the save see the edited contacts.
        /// </summary>
        public IndividualEntity GetModel()
        {
            Individual.PhoneContacts = PhoneContacts.PhoneContacts;
            Individual.EmailContacts = EmailContacts.EmailContacts;

            return Individual;
        }

        public string SelectedTitle
        {
            get => selectedTitle;

            set
            {
                if (selectedTitle != value)
                {
                    selectedTitle = value;
                    Individual.Title = value;
                }
            }
        }

        public System.Collections.Generic.List<string> Titles { get; }

        public void EditContactDetails()
        {
            IsContactsDialogOpen = true;
        }

        /// <summary>
        /// On success the parent screen, when there is one, closes with a true result; any
        /// exception is shown and the screen stays open.
        /// </summary>
        public async Task OKAsync()
        {
            try
            {
                if (Validate())
                {
                    // Flagged contacts are deleted from the store while the lists still hold them
                    // and are then dropped from the lists, so the saved model carries only the
                    // remaining ones.
                    await dataRepository.Clients.DeleteContactsAsync(PhoneContacts.PhoneContacts.Where(x => x.IsDeleted), EmailContacts.EmailContacts.Where(x => x.IsDeleted));
                    PhoneContacts.RemoveDeletedItems();
                    EmailContacts.RemoveDeletedItems();
                    var c = await dataRepository.Clients.SaveClientDetailsAsync(GetModel());
                    // Copying the saved client's Id back means later calls by Id, such as the
                    // credential reset, use the stored id, which matters for a new client.
                    Individual.Id = c.Id;

                    ((Screen)Parent)?.TryClose(true);
                }
            }
            catch (Exception e)
            {
                messagingService.DisplayException(e);
            }
        }

        /// <summary>
        /// Caliburn.Micro guard for OKAsync, so the action is always enabled.
        /// </summary>
        public bool CanOKAsync => true;

        /// <summary>
        /// New clients show neither password action; existing ones show Set when no password is
        /// stored and Change otherwise.
        /// </summary>
        public bool SetPasswordVisibity => !isNew && Individual.Password == null;

        public bool ChangePasswordVisibity => !isNew && Individual.Password != null;

        /// <summary>
        /// Guard for ResetCredentialsAsync, re-read after a reset so the action disables once the
        /// token is empty.
        /// </summary>
        public bool CanResetCredentialsAsync => !string.IsNullOrEmpty(Individual.AuthToken);

        /// <summary>
        /// As for a business client: after the user's Yes the client's stored HMRC token is cleared.
        /// </summary>
        public async Task ResetCredentialsAsync()
        {
            try
            {
                if (messagingService.ShowMessage("Are you sure you wish to remove the client HMRC credentials?", DialogType.Question, "Confirm") == DialogResponse.Yes)
                {
                    // The store is cleared before the local copy, so if this call throws, the
                    // token stays and the guard remains enabled.
                    await dataRepository.Clients.SetClientAuthTokenAsync(Individual.Id, string.Empty);
                    Individual.AuthToken = string.Empty;
                    NotifyOfPropertyChange(() => CanResetCredentialsAsync);
                    messagingService.ShowMessage("HMRC credentials successfully reset", DialogType.Message);
                }
            }
            catch (Exception e)
            {
                messagingService.DisplayException(e);
            }
        }

        /// <summary>
        /// As for a business client: sets or changes the client password and tells the client list.
        /// </summary>
        public async Task ChangePasswordAsync()
        {
            // The dialog is told whether a password already exists; only a true dialog result
            // updates the entity and both visibility flags, and publishes the password event.
            var viewmodel = new Users.UpdatePasswordViewModel(dataRepository, messagingService, Individual.Id, Individual.Password != null);
            if (messagingService.DisplayDialog(viewmodel) == true)
            {
                Individual.Password = viewmodel.UpdatedPassword;
                NotifyOfPropertyChange(() => SetPasswordVisibity);
                NotifyOfPropertyChange(() => ChangePasswordVisibity);
                await IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new Common.UI.Events.ClientPasswordChangedEvent(Individual.Id, Individual.Password != null));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Callback the contact dialog invokes on closing; only a confirmed close copies its lists
        /// into the wrappers.
        /// </summary>
        private void CloseDialog(bool update)
        {
            if (update)
            {
                PhoneContacts.SetDetails(ContactsViewModel.PhoneContacts);
                EmailContacts.SetDetails(ContactsViewModel.EmailContacts);
            }

            IsContactsDialogOpen = false;
        }

        /// <summary>
        /// Calls GetModel first, so the entity takes the edited contacts even when validation
        /// fails; any validation result is shown and blocks the save.
        /// </summary>
        private bool Validate()
        {
            var client = GetModel();
            var validations = IoC.Get<IEntityValidations>().ValidateEntity(client).ToList();

            if (validations.Any())
            {
                messagingService.DisplayValidationErrors(validations);
                return false;
            }

            return true;
        }

        #endregion
    }
}
