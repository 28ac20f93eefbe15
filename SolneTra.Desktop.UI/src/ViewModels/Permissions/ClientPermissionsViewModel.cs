/*
 * Shows the client-related permission flags as one tab of the permission editor, as bool
 * properties bound to the view. Each time a permission service is assigned, through the
 * constructor or the PermissionService property, SetPermissions overwrites those flags from
 * HasPermission. GetSelectedPermissions turns the flags back into permission values when the
 * container saves.
 */
using Caliburn.Micro;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SolneTra.Desktop.UI.ViewModels.Permissions
{
    [Export(typeof(IPermissionTab))]
    class ClientPermissionsViewModel : Screen, IPermissionTab
    {
        bool isReadOnly; private IPermissionService permissionService;
        [ImportingConstructor]
        public ClientPermissionsViewModel(IPermissionService permissionService)
        {
            DisplayName = "Client";
            // Going through the property rather than the field loads the flags at once, so
            // permissionService must not be null here: SetPermissions dereferences it and a null
            // would throw a NullReferenceException.
            PermissionService = permissionService;
        }

        /// <summary>
        /// The container sorts tabs ascending by this value, so this tab comes before any tab with
        /// a higher number.
        /// </summary>
        public int TabOrder => 1;

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                // Notification is raised only on an actual change, so setting the same value twice
                // causes no extra view update.
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    NotifyOfPropertyChange(() => IsReadOnly);
                }
            }
        }

        /// <summary>
        /// Builds the list in a fixed order, one entry per true flag. For example, with only
        /// CanEditClient and CanViewClients set it returns those two values in that order; with no
        /// flag set the list is empty rather than null.
        /// </summary>
        public IEnumerable<SolneTraPermission> GetSelectedPermissions()
        {
            var permissions = new List<SolneTraPermission>();

            if (CanCreateClient)
                permissions.Add(SolneTraPermission.CanCreateClient);

            if (CanDeleteClient)
                permissions.Add(SolneTraPermission.CanDeleteClient);

            if (CanEditClient)
                permissions.Add(SolneTraPermission.CanEditClient);

            if (CanViewClients)
                permissions.Add(SolneTraPermission.CanViewClients);

            if (CanViewClientAuditLog)
                permissions.Add(SolneTraPermission.CanViewClientAuditLog);

            if (CanHardDeleteClient)
                permissions.Add(SolneTraPermission.CanHardDeleteClient);

            return permissions;
        }

        /// <summary>
        /// These auto-properties raise no change notification, so after a new service is assigned
        /// the container calls Refresh on the tab so the view rereads them.
        /// </summary>
        public bool CanCreateClient { get; set; }
        public bool CanDeleteClient { get; set; }
        public bool CanEditClient { get; set; }
        public bool CanViewClients { get; set; }
        public bool LimitViewToOwnClients { get; set; }
        public bool CanViewClientAuditLog { get; set; }
        public bool CanHardDeleteClient { get; set; }

        public IPermissionService PermissionService
        {
            set
            {
                permissionService = value;
                // Every assignment reloads the flags, so choices made in the view but not saved
                // are discarded when another service is set.
                SetPermissions(permissionService);
            }

            get
            {
                return permissionService;
            }
        }

        void SetPermissions(IPermissionService permissionService)
        {
            CanCreateClient = permissionService.HasPermission(SolneTraPermission.CanCreateClient);
            CanDeleteClient = permissionService.HasPermission(SolneTraPermission.CanDeleteClient);
            CanEditClient = permissionService.HasPermission(SolneTraPermission.CanEditClient);
            CanViewClients = permissionService.HasPermission(SolneTraPermission.CanViewClients);
            CanViewClientAuditLog = permissionService.HasPermission(SolneTraPermission.CanViewClientAuditLog);
            CanHardDeleteClient = permissionService.HasPermission(SolneTraPermission.CanHardDeleteClient);
        }
    }
}
