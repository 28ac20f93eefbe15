/*
 * Edits a business client, new or existing, in a dialog hosted by the parent Screen. One of the
 * Initialise overloads must run first, because it sets Business, which nearly every property
 * dereferences. It also builds the phone and email child view models and the contacts editor,
 * which reports back through CloseDialog. OKAsync validates, deletes contacts flagged as deleted,
 * saves the entity, copies the saved Id back and closes the dialog with true.
 * ResetCredentialsAsync and ChangePasswordAsync change stored credentials directly through the
 * repository and dialogs, separately from the OK save.
 */
namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    using System;
    using Caliburn.Micro;
    using System.Linq;
    using SolneTra.Common.UI.Interfaces;
    using SolneTra.Common.UI.Events;
    using SolneTra.Desktop.UI.ViewModels.Users;
    using SolneTra.Domain.Models;
    using System.Threading.Tasks;
    using SolneTra.Domain.Interfaces;

    internal class BusinessClientViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly IEventAggregator eventAggregator;

        private bool isContactsDialogOpen;
        /// <summary>
        /// True when Initialise created a fresh entity; it makes both password visibility flags
        /// false.
        /// </summary>
        private bool isNew = false;



        public BusinessClientViewModel(IDataRepository dataRepository, IMessagingService messagingService, IEventAggregator eventAggregator)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.eventAggregator = eventAggregator;
        }


        public void Initialise(BusinessEntity entity)
        {
            this.Business = entity;

            // Passing false keeps the supplied entity instead of replacing it with a new one.
            this.Initialise(this.Business.BusinessType, false);

        }

        public void Initialise(BusinessType type, bool isNew = true)
        {
            // For a new client the entity is created here with only its BusinessType set.
            this.isNew = isNew;
            if (isNew)
            {
                this.Business = new BusinessEntity() { BusinessType = type };
            }

            this.ClientImage = Utilities.Functions.GetProfileImage(this.Business);
            this.PhoneContacts = new ClientPhoneContactsViewModel(this.Business.PhoneContacts);
            this.EmailContacts = new ClientEmailContactsViewModel(this.Business.EmailContacts);

            // The editor receives the live contact collections and CloseDialog as its callback;
            // CloseDialog copies edits back only when told to update.
            this.ContactsViewModel = new EditContactsViewModel(this.EmailContacts.EmailContacts, this.PhoneContacts.PhoneContacts, this.messagingService, this.CloseDialog);
        }

        public System.Windows.Media.DrawingImage ClientImage { get; set; }

        public BusinessEntity Business { get; set; }

        public string BusinessName
        {
            get
            {
                return this.Business.ClientName;
            }

            set
            {
                if (this.Business.ClientName != value)
                {
                    this.Business.ClientName = value;
                    this.NotifyOfPropertyChange("BusinessName");
                    // CanOKAsync depends on ClientName, so its guard must be re-evaluated whenever
                    // the name changes.
                    this.NotifyOfPropertyChange(() => this.CanOKAsync);
                }
            }
        }

        public bool OverrideHMRCCredentials
        {
            get
            {
                // A null override flag reads as false.
                return this.Business.OverrideHMRCCredentials.GetValueOrDefault();
            }

            set
            {
                this.Business.OverrideHMRCCredentials = value;
            }
        }

        public bool IsCompany
        {
            get
            {
                return this.Business.BusinessType == BusinessType.LimitedCompany;
            }
        }

        public ClientPhoneContactsViewModel PhoneContacts { get; private set; }

        public ClientEmailContactsViewModel EmailContacts { get; private set; }

        public async Task OKAsync()
        {
            try
            {
                // Validate calls GetModel, so the contact lists are pushed into Business before
                // validation, including rows flagged as deleted.
                if (this.Validate())
                {
                    // delete flagged contacts
                    await this.dataRepository.Clients.DeleteContactsAsync(
                        this.PhoneContacts.PhoneContacts.Where(x => x.IsDeleted),
                        this.EmailContacts.EmailContacts.Where(x => x.IsDeleted));

                    // remove deleted contacts from lists
                    this.PhoneContacts.RemoveDeletedItems();
                    // Flagged rows are removed after the repository delete and before GetModel
                    // below, so the saved entity carries only the surviving contacts.
                    this.EmailContacts.RemoveDeletedItems();

                    ClientEntity client = await dataRepository.Clients.SaveClientDetailsAsync(this.GetModel());

                    // Copying the Id back gives a newly created client the Id assigned by the
                    // save.
                    this.Business.Id = client.Id;

                    if (this.Parent != null)
                    {
                        ((Screen)this.Parent).TryClose(true);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in validation, delete or save is shown to the user, and the dialog
                // stays open.
                this.messagingService.DisplayException(e);
            }
        }

        public bool CanOKAsync
        {
            // Caliburn binds this as the guard of OKAsync, so a null or empty name disables OK.
            get { return !string.IsNullOrEmpty(this.Business.ClientName); }
        }

        public bool IsContactsDialogOpen
        {
            get { return this.isContactsDialogOpen; }
            set
            {
                if (this.isContactsDialogOpen != value)
                {
                    this.isContactsDialogOpen = value;
                    this.NotifyOfPropertyChange("IsContactsDialogOpen");
                }
            }
        }

        public void EditContactDetails()
        {
            this.IsContactsDialogOpen = true;
        }

        public bool CanResetCredentialsAsync
        {
            get
            {
                // The reset action is available only while a token is stored.
                return !string.IsNullOrEmpty(this.Business.AuthToken);
            }
        }

        public async Task ResetCredentialsAsync()
        {
            try
            {
                DialogResponse response = this.messagingService.ShowMessage(
                                                "Are you sure you wish to remove the client HMRC credentials?", 
                                                DialogType.Question, 
                                                "Confirm");

                if (response == DialogResponse.Yes)
                {
                    // Clears the token for the repository's CurrentClientId, then clears it
                    // locally and refreshes the guard so the reset action disables.
                    await this.dataRepository.Clients.SetClientAuthTokenAsync(this.dataRepository.CurrentClientId, string.Empty);
                    this.Business.AuthToken = string.Empty;

                    this.NotifyOfPropertyChange(() => this.CanResetCredentialsAsync);

                    this.messagingService.ShowMessage("HMRC credentials successfully reset", DialogType.Message);
                }
            }
            catch (Exception e)
            {
                this.messagingService.DisplayException(e);
            }
        }

        public EditContactsViewModel ContactsViewModel { get; set; }

        /// <summary>
        /// Callback from the contacts editor. True replaces both contact lists with the editor's
        /// lists, false discards the editor's changes, and the dialog flag is cleared either way.
        /// </summary>
        private void CloseDialog(bool update)
        {
            if (update)
            {
                this.PhoneContacts.SetDetails(this.ContactsViewModel.PhoneContacts);
                this.EmailContacts.SetDetails(this.ContactsViewModel.EmailContacts);
            }

            this.IsContactsDialogOpen = false;
        }

        public BusinessEntity GetModel()
        {
            // Writes the bound collections back into the entity on every call, so the returned
            // Business reflects the current contact edits.
            this.Business.PhoneContacts = this.PhoneContacts.PhoneContacts;
            this.Business.EmailContacts = this.EmailContacts.EmailContacts;

            return this.Business;
        }

        private bool Validate()
        {
            // The validations are resolved from the IoC container at call time rather than
            // injected.
            IEntityValidations entityValidations = IoC.Get<IEntityValidations>();

            BusinessEntity client = this.GetModel();
            var errors = entityValidations.ValidateEntity(client).ToList();

            // Any error blocks the save: the messages are shown and false is returned.
            if (errors.Any())
            {
                this.messagingService.DisplayValidationErrors(errors);
                return false;
            }

            return true;
        }

        public bool SetPasswordVisibity
        {
            get
            {
                // For an existing client exactly one of this and ChangePasswordVisibity is true,
                // depending on whether a password is stored; for a new client both are false.
                return this.isNew == false && this.Business.Password == null;
            }
        }

        public bool ChangePasswordVisibity
        {
            get
            {
                return this.isNew == false && this.Business.Password != null;
            }
        }

        public async Task ChangePasswordAsync()
        {
             // The last argument tells the dialog whether a password already exists.
             UpdatePasswordViewModel viewmodel = new UpdatePasswordViewModel(this.dataRepository, this.messagingService, Business.Id, this.Business.Password != null);

            // Only a true dialog result updates the entity; cancelling leaves Password and both
            // visibility flags unchanged.
            if (this.messagingService.DisplayDialog(viewmodel) == true)
            {
                this.Business.Password = viewmodel.UpdatedPassword;
                this.NotifyOfPropertyChange(() => this.SetPasswordVisibity);
                this.NotifyOfPropertyChange(() => this.ChangePasswordVisibity);

                // Listeners receive the client Id and whether a password is now set.
                await eventAggregator.PublishOnUIThreadAsync(new ClientPasswordChangedEvent(this.Business.Id, this.Business.Password != null));
            }
        }
    }
}
