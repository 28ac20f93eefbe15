/*
 * Hosts all exported permission tabs in one conductor, ordered by TabOrder, and keeps the role id,
 * name and description being edited. A caller, or a UserPermissionsLoadedEvent, first assigns a
 * permission service, which copies the role details here and passes the service to every tab.
 * SetReadonlyState then switches editing on or off for all tabs together. SaveAsync collects each
 * tab's selected permissions, stores them with the role details, and closes the parent screen with
 * a true result. The same instance is reused as a dialog for different roles.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Permissions
{
    [Export(typeof(PermissionContainerViewModel))]
    class PermissionContainerViewModel : Conductor<IPermissionTab>.Collection.OneActive, IHandle<UserPermissionsLoadedEvent>
    {
        /// <summary>
        /// Set only from a permission service or from the event, and sent to SaveRoleDetailsAsync
        /// as the key of the role being saved.
        /// </summary>
        private int roleId;
        private bool isRolePermissions;
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;

        [ImportingConstructor]
        public PermissionContainerViewModel([ImportMany] IEnumerable<IPermissionTab> items, IEventAggregator eventAggregator, IDataRepository dataRepository, IMessagingService messagingService)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            // Tabs are added in ascending TabOrder, which also fixes the order in which SaveAsync
            // gathers permissions. With no exported tab, Items.First below throws an
            // InvalidOperationException.
            Items.AddRange(items.OrderBy(x => x.TabOrder));
            EnsureItem(Items.First());

            // Subscribing is what lets Handle receive UserPermissionsLoadedEvent messages.
            eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Deactivation is always passed on as non-closing, so the conductor keeps its tabs and the
        /// same instance can be shown again for the next role.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            //Ensure we dont close
            base.OnDeactivate(false);
        }

        /// <summary>
        /// Closing with false tells the dialog caller that nothing was saved.
        /// </summary>
        public void Close()
        {
            (Parent as Screen)?.TryClose(false);
        }

        /// <summary>
        /// In read-only mode this does nothing, so viewing a role can never write it back.
        /// </summary>
        public async Task SaveAsync()
        {
            //Get all the selected permissions from the tabs
            if (!IsReadOnly)
            {
                try
                {
                    var permissions = new List<SolneTraPermission>();

                    // Every tab contributes, active or not, so permissions on tabs the user never
                    // opened are saved as loaded.
                    foreach (var tab in Items)
                    {
                        permissions.AddRange(tab.GetSelectedPermissions());
                    }

                    //Save permission service
                    await dataRepository.Users.SaveRoleDetailsAsync(roleId, RoleName, RoleDescription, permissions);

                    // The success message is shown before the dialog closes with true. On any
                    // failure the exception is shown and the dialog stays open with the user's
                    // edits.
                    messagingService.ShowMessage("Role details successfully updated.", DialogType.Message);

                    (Parent as Screen)?.TryClose(true);
                }
                catch (System.Exception ex)
                {
                    messagingService.DisplayException(ex);
                }
            }
        }

        /// <summary>
        /// IsReadOnly is an auto-property, so the notification has to be raised by hand here for
        /// the view to update.
        /// </summary>
        public void SetReadonlyState(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            NotifyOfPropertyChange(() => IsReadOnly);

            foreach (var tab in Items)
            {
                tab.IsReadOnly = isReadOnly;
            }
        }

        /// <summary>
        /// Each tab reloads its flags from the service. The cast to Screen means every tab must
        /// derive from Screen, and Refresh makes the view reread the tab's auto-properties.
        /// </summary>
        public void SetPermissionService(IPermissionService permissionService)
        {
            roleId = permissionService.RoleId;
            RoleName = permissionService.RoleName;
            RoleDescription = permissionService.RoleDescription;
            NotifyOfPropertyChange(() => RoleName);
            NotifyOfPropertyChange(() => RoleDescription);

            foreach (var tab in Items)
            {
                tab.PermissionService = permissionService;
                ((Screen)tab).Refresh();
            }
        }

        /// <summary>
        /// The role details copied from the event are then replaced by those of the service
        /// resolved from IoC, because SetPermissionService sets them again.
        /// </summary>
        public void Handle(UserPermissionsLoadedEvent message)
        {
            roleId = message.RoleId;
            RoleName = message.RoleName;
            RoleDescription = message.RoleDescription;
            NotifyOfPropertyChange(() => RoleName);
            NotifyOfPropertyChange(() => RoleDescription);

            SetPermissionService(IoC.Get<IPermissionService>());
        }

        /// <summary>
        /// Set by callers only while a role dialog is open and cleared afterwards. It notifies only
        /// on an actual change.
        /// </summary>
        public bool IsRolePermissions
        {
            get
            {
                return isRolePermissions;
            }
            set
            {
                if (isRolePermissions != value)
                {
                    isRolePermissions = value;
                    NotifyOfPropertyChange(() => IsRolePermissions);
                }
            }
        }

        public bool IsReadOnly { get; set; }
        public string RoleName { get; set; }
        public string RoleDescription { get; set; }
    }
}
