using Caliburn.Micro;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SolneTra.Desktop.UI.ViewModels.Permissions
{
    /// <summary>
    /// Each IPermissionTab export is imported by PermissionContainerViewModel and ordered by
    /// TabOrder.
    /// </summary>
    [Export(typeof(IPermissionTab))]
    class ClientPermissionsViewModel : Screen, IPermissionTab
    {
        bool isReadOnly; private IPermissionService permissionService;
        [ImportingConstructor]
        public ClientPermissionsViewModel(IPermissionService permissionService)
        {
            DisplayName = "Client";
            PermissionService = permissionService;
        }

        public int TabOrder => 1;

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    NotifyOfPropertyChange(() => IsReadOnly);
                }
            }
        }

        /// <summary>
        /// Only the checked flags are mapped to permissions; LimitViewToOwnClients has no matching
        /// permission here, so it is never included.
        /// </summary>
        public IEnumerable<SolneTraPermission> GetSelectedPermissions()
        {
            var permissions = new List<SolneTraPermission>();

            if (CanCreateClient)
                permissions.Add(SolneTraPermission.CreateClientPermission);

            if (CanDeleteClient)
                permissions.Add(SolneTraPermission.DeleteClientPermission);

            if (CanEditClient)
                permissions.Add(SolneTraPermission.EditClientPermission);

            if (CanViewClients)
                permissions.Add(SolneTraPermission.ViewClientsPermission);

            if (CanViewClientAuditLog)
                permissions.Add(SolneTraPermission.ViewClientAuditLogPermission);

            if (CanHardDeleteClient)
                permissions.Add(SolneTraPermission.HardDeleteClientPermission);

            return permissions;
        }

        /// <summary>
        /// These plain auto-properties raise no change notifications; the container calls Refresh
        /// on the tab after a new service is set.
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
                // Setting a service overwrites every flag from HasPermission, which discards any
                // unsaved checkbox edits.
                permissionService = value;
                SetPermissions(permissionService);
            }

            get
            {
                return permissionService;
            }
        }

        void SetPermissions(IPermissionService permissionService)
        {
            CanCreateClient = permissionService.HasPermission(SolneTraPermission.CreateClientPermission);
            CanDeleteClient = permissionService.HasPermission(SolneTraPermission.DeleteClientPermission);
            CanEditClient = permissionService.HasPermission(SolneTraPermission.EditClientPermission);
            CanViewClients = permissionService.HasPermission(SolneTraPermission.ViewClientsPermission);
            CanViewClientAuditLog = permissionService.HasPermission(SolneTraPermission.ViewClientAuditLogPermission);
            CanHardDeleteClient = permissionService.HasPermission(SolneTraPermission.HardDeleteClientPermission);
        }
    }
}
