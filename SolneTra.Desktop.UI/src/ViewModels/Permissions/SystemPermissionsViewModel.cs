/*
 * The System tab of the permission editor, exported as an IPermissionTab with TabOrder 0.
 * Assigning PermissionService loads each flag from the service's HasPermission.
 * GetSelectedPermissions turns the flags that are set back into SolneTraPermission values. Turning
 * off CanAccessSystemSettings also clears the four edit flags that depend on it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Caliburn.Micro;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Desktop.UI.ViewModels.Permissions
{
    [Export(typeof(IPermissionTab))]
    internal class SystemPermissionsViewModel : Screen, IPermissionTab
    {
        private bool isReadOnly;
        private bool canAccessSystemSettings;
        private IPermissionService permissionService;

        [ImportingConstructor]
        public SystemPermissionsViewModel(IPermissionService permissionService)
        {
            DisplayName = "System";
            // Assigning through the property rather than the field makes the setter load every
            // flag while the object is built.
            PermissionService = permissionService;
        }

        /// <summary>
        /// Like the four edit flags, this is a plain property with no notification; of the six
        /// permission flags, only CanAccessSystemSettings raises change notification from its own
        /// setter.
        /// </summary>
        public bool CanViewAccountPermissions { get; set; }

        public bool CanAccessSystemSettings
        {
            get => canAccessSystemSettings;
            set
            {
                if (canAccessSystemSettings == value) return;
                canAccessSystemSettings = value;
                NotifyOfPropertyChange(nameof(CanAccessSystemSettings));
                // Runs only on a change from true to false, since setting false when already false
                // returns early. The edit properties do not notify on their own, so their
                // notifications are raised here explicitly.
                if (!canAccessSystemSettings)
                {
                    // Editing permissions is linked to the system settings permission
                    CanEditPermissions = false;
                    CanEditGeneral = false;
                    CanEditData = false;
                    CanEditLicences = false;
                    NotifyOfPropertyChange(() => CanEditPermissions);
                    NotifyOfPropertyChange(() => CanEditGeneral);
                    NotifyOfPropertyChange(() => CanEditData);
                    NotifyOfPropertyChange(() => CanEditLicences);
                }
            }
        }

        public bool CanEditPermissions { get; set; }

        public bool CanEditGeneral { get; set; }

        public bool CanEditData { get; set; }

        public bool CanEditLicences { get; set; }

        /// <summary>
        /// 0 puts this tab before the VAT tab, whose order is 2.
        /// </summary>
        public int TabOrder => 0;

        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                if (isReadOnly == value) return;
                isReadOnly = value;
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }

        /// <summary>
        /// The property names differ from the permissions they produce: CanEditGeneral adds
        /// CanAccessGeneralSettings, CanEditData adds CanAccessDataSettings, CanEditPermissions
        /// adds CanAccessPermissionSettings and CanEditLicences adds CanAccessLicenceSettings.
        /// </summary>
        public IEnumerable<SolneTraPermission> GetSelectedPermissions()
        {
            var selected = new List<SolneTraPermission>();

            if (CanViewAccountPermissions)
            {
                selected.Add(SolneTraPermission.CanViewAccountPermissions);
            }

            if (CanAccessSystemSettings)
            {
                selected.Add(SolneTraPermission.CanAccessSystemSettings);
            }

            if (CanEditGeneral)
            {
                selected.Add(SolneTraPermission.CanAccessGeneralSettings);
            }

            if (CanEditData)
            {
                selected.Add(SolneTraPermission.CanAccessDataSettings);
            }

            if (CanEditPermissions)
            {
                selected.Add(SolneTraPermission.CanAccessPermissionSettings);
            }
            if (CanEditLicences)
            {
                selected.Add(SolneTraPermission.CanAccessLicenceSettings);
            }

            return selected;
        }

        public IPermissionService PermissionService
        {
            get => permissionService;
            set
            {
                permissionService = value;
                // Every flag is reloaded at once, so assigning a service overwrites any boxes the
                // user has already ticked.
                SetPermissions(permissionService);
            }
        }

        private void SetPermissions(IPermissionService permissionService)
        {
            CanViewAccountPermissions = permissionService.HasPermission(SolneTraPermission.CanViewAccountPermissions);
            // Loaded before the edit flags, so clearing them when this is false cannot wipe the
            // values set on the lines below.
            CanAccessSystemSettings = permissionService.HasPermission(SolneTraPermission.CanAccessSystemSettings);
            CanEditGeneral = permissionService.HasPermission(SolneTraPermission.CanAccessGeneralSettings);
            CanEditData = permissionService.HasPermission(SolneTraPermission.CanAccessDataSettings);
            CanEditPermissions = permissionService.HasPermission(SolneTraPermission.CanAccessPermissionSettings);
            CanEditLicences = permissionService.HasPermission(SolneTraPermission.CanAccessLicenceSettings);
        }
    }
}
