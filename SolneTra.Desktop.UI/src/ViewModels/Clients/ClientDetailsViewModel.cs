/*
 * Displays a read-only summary of one client and offers edit, soft delete and home actions, each
 * with a guard backed by the permission service. SetClient flattens the entity into display
 * strings, picks which email and phone contacts to show, and then raises change notification for
 * every property. EditClientDetails opens the matching business or individual editor as a dialog.
 * When that dialog returns true, it feeds the edited model back through SetClient and publishes an
 * update event. DeleteClientAsync soft-deletes after confirmation, publishes the related events
 * and returns to the home view.
 */
namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    using Caliburn.Micro;
    using Common.UI.Events;
    using System;
    using SolneTra.Common.UI.Interfaces;
    using SolneTra.Domain.Models;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using SolneTra.Domain;
    using SolneTra.Domain.Interfaces;

    [Export(typeof(ClientDetailsViewModel))]
    public class ClientDetailsViewModel : Screen
    {
        private readonly IMessagingService messagingService;
        private readonly IDataRepository dataRepository;
        private readonly IEventAggregator eventAggregator;
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IPermissionService permissionService;
        /// <summary>
        /// Holds the entity last passed to SetClient; edit and delete act on it.
        /// </summary>
        private ClientEntity client;

        [ImportingConstructor]
        public ClientDetailsViewModel(IDataRepository dataRepository, IMessagingService messagingService, IEventAggregator eventAggregator, IScreenNavigationService screenNavigationService, IPermissionService permissionService)
        {
            this.eventAggregator = eventAggregator;
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.screenNavigationService = screenNavigationService;
            this.permissionService = permissionService;
        }

        public void SetClient(ClientEntity client)
        {
            // A null client leaves every displayed value unchanged.
            if (client != null)
            {
                this.client = client;
                

                this.ClientImage = Utilities.Functions.GetProfileImage(client);
                this.Name = client.DisplayName;
                this.ClientRef = client.Reference;

                // Non-empty lines are joined with line breaks, and the postcode goes last without
                // one. For example, Line1 "1 High St", a blank Line2, Line3 "Town" and postcode
                // "AB1 2CD" give three lines. With no postcode the text ends in a line break.
                this.Address = string.Empty;
                if (!string.IsNullOrEmpty(client.Line1))
                {
                    this.Address += client.Line1 + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(client.Line2))
                {
                    this.Address += client.Line2 + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(client.Line3))
                {
                    this.Address += client.Line3 + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(client.Line4))
                {
                    this.Address += client.Line4 + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(client.Postcode))
                {
                    this.Address += client.Postcode;
                }

                this.UTR = client.UTR;

                // CRN and VAT are set only for business clients and NINO only for individuals; the
                // fields for the other kind keep whatever value they had.
                var business = client as BusinessEntity;
                if (business != null)
                {
                    this.CRN = business.CompanyNumber;
                    this.VAT = business.VATNumber;
                }

                var individual = client as IndividualEntity;
                if (individual != null)
                {
                    this.NINO = individual.NINO;
                }


                // Email choice falls back from the primary contact to the first Work contact, then
                // the first Personal one. If none match, null is passed to the model.
                EmailContactEntity email = client.EmailContacts.FirstOrDefault(x => x.IsPrimary);

                if (email == null)
                {
                    email = client.EmailContacts.FirstOrDefault(x => x.Type == EmailContactType.Work);
                }

                if (email == null)
                {
                    email = client.EmailContacts.FirstOrDefault(x => x.Type == EmailContactType.Personal);
                }


                this.Email = new Model.EmailContactModel(email);

                // Mobile is chosen by type alone, ignoring the primary flag.
                PhoneContactEntity mob = client.PhoneContacts.FirstOrDefault(x => x.Type == PhoneContactType.Mobile);

                this.Mobile = new Model.PhoneContactModel(mob);

                // Telephone uses the same primary, Work, Personal fallback as email, so it can
                // pick a Mobile contact only if that contact is primary.
                PhoneContactEntity ph = client.PhoneContacts.FirstOrDefault(x => x.IsPrimary);

                if (ph == null)
                {
                    ph = client.PhoneContacts.FirstOrDefault(x => x.Type == PhoneContactType.Work);
                }

                if (ph == null)
                {
                    ph = client.PhoneContacts.FirstOrDefault(x => x.Type == PhoneContactType.Personal);
                }

                this.Telephone = new Model.PhoneContactModel(ph);

                // Avoids showing one number twice. For example, a single mobile contact marked
                // primary is picked for both Mobile and Telephone; Telephone is then cleared and
                // only Mobile is shown.
                if (mob != null && ph != null)
                {
                    if (mob.PhoneNumber == ph.PhoneNumber)
                    {
                        this.Telephone = null;
                    }
                }

                // Raises change notification for all properties at once, since the assignments
                // above do not notify individually.
                this.Refresh();
            }
        }

        #region Public Properties

        public System.Windows.Media.DrawingImage ClientImage { get; set; }

        public string Name { get; private set; }

        public string ClientRef { get; private set; }

        public string Address { get; private set; }

        public Model.PhoneContactModel Telephone { get; private set; }

        public Model.PhoneContactModel Mobile { get; private set; }

        public Model.EmailContactModel Email { get; private set; }

        public string UTR { get; private set; }

        public string NINO { get; private set; }

        public string VAT { get; private set; }

        public string CRN { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this user can edit a client.
        /// </summary>
        public bool CanEditClientDetails => this.permissionService.HasPermission(SolneTraPermission.CanEditClient);


        #endregion

        #region Public Methods

        public void EditClientDetails()
        {
            Screen view = null;

            // The editor is chosen by the entity's runtime type, and each editor is initialised
            // with the existing entity before display.
            if (this.client is BusinessEntity)
            {
                view = new BusinessClientViewModel(this.dataRepository, this.messagingService, this.eventAggregator);
                ((BusinessClientViewModel)view).Initialise(this.client as BusinessEntity);
            }
            else if (this.client is IndividualEntity)
            {
                view = new IndividualClientViewModel(this.dataRepository, this.messagingService);
                ((IndividualClientViewModel)view).Initialise(this.client as IndividualEntity);
            }

            bool? result = this.messagingService.DisplayDialog(view);

            // A null or false result means the edit was cancelled, and nothing is refreshed.
            if (result.HasValue && result.Value)
            {
                // Takes the editor's model back and rebuilds the summary from it. The update event
                // is then queued onto the UI thread without being awaited.
                this.client = !(this.client is BusinessEntity) ? ((IndividualClientViewModel)view).GetModel() : ((BusinessClientViewModel)view).GetModel();

                this.SetClient(this.client);
                this.eventAggregator.BeginPublishOnUIThread(new ClientEntityChangedEvent(this.client, DBAction.Updated));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this user can delete a client
        /// </summary>
        public bool CanDeleteClientAsync => this.permissionService.HasPermission(SolneTraPermission.CanDeleteClient);

        public async Task DeleteClientAsync()
        {
            if (this.client != null)
            {
                try
                {
                    string message = "Are you sure you wish to delete this client? Once deleted any related data will be inaccessible.";
                    if (this.messagingService.ShowMessage(message, DialogType.Question, "Confim delete") == DialogResponse.Yes)
                    {
                        // The steps run in this order: soft delete, tell listeners the client is
                        // gone, signal the recent list with a null argument, then leave this view
                        // for home.
                        await this.dataRepository.Clients.DeleteClientSoftAsync(this.client.Id);
                        await this.eventAggregator.PublishOnUIThreadAsync(new ClientEntityChangedEvent(this.client, DBAction.Deleted));
                        await this.eventAggregator.PublishOnUIThreadAsync(new UserRecentListChangedEvent(null));
                        await this.screenNavigationService.NavigateToHomeViewAsync();
                    }
                }
                catch (Exception e)
                {
                    // A failure at any step is shown to the user, and the remaining steps are
                    // skipped.
                    this.messagingService.DisplayException(e);
                }
            }
        }

        public bool CanHomeAsync => this.permissionService.CanNavigateToHomePage;

        public async Task HomeAsync()
        {
            await this.screenNavigationService.NavigateToHomeViewAsync();
        }

        #endregion
    }
}
