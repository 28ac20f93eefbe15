/*
 * The VAT tab of the permission editor, exported as an IPermissionTab with TabOrder 2. Assigning
 * PermissionService loads five VAT flags from the service's HasPermission. GetSelectedPermissions
 * returns the permission of the same name for each flag that is set. Unlike the System tab, the
 * flags do not depend on one another and raise no change notification.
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
    internal class VatPermissionsViewModel : Screen, IPermissionTab
    {
        private bool isReadOnly;
        private IPermissionService permissionService;

        [ImportingConstructor]
        public VatPermissionsViewModel(IPermissionService permissionService)
        {
            DisplayName = "VAT";
            // Going through the property makes its setter load all five flags during construction.
            PermissionService = permissionService;
        }

        /// <summary>
        /// 2 places this tab after the System tab, whose order is 0.
        /// </summary>
        public int TabOrder => 2;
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
        /// Each flag that is set adds the permission with the same name; if none are set, the list
        /// is empty.
        /// </summary>
        public IEnumerable<SolneTraPermission> GetSelectedPermissions()
        {
            var selected = new List<SolneTraPermission>();

            if (CanViewVatModule)
            {
                selected.Add(SolneTraPermission.CanViewVatModule);
            }

            if (CanFinaliseVatPeriod)
            {
                selected.Add(SolneTraPermission.CanFinaliseVatPeriod);
            }

            if (CanPrintVatPeriod)
            {
                selected.Add(SolneTraPermission.CanPrintVatPeriod);
            }

            if (CanImportVatPeriod)
            {
                selected.Add(SolneTraPermission.CanImportVatPeriod);
            }
            if (CanBulkImportVatPeriods)
            {
                selected.Add(SolneTraPermission.CanBulkImportVatPeriods);
            }

            return selected;
        }

        public IPermissionService PermissionService
        {
            get => permissionService;
            set
            {
                permissionService = value;
                // Assigning a service again reloads all five flags and discards any unsaved
                // changes.
                SetPermissions(permissionService);
            }
        }

        public bool CanViewVatModule { get; set; }

        public bool CanFinaliseVatPeriod { get; set; }

        public bool CanPrintVatPeriod { get; set; }

        public bool CanImportVatPeriod { get; set; }

        public bool CanBulkImportVatPeriods { get; set; }

        /// <summary>
        /// Called only from the PermissionService setter, with the value that was just stored in
        /// the field.
        /// </summary>
        private void SetPermissions(IPermissionService permissionService)
        {
            CanViewVatModule = permissionService.HasPermission(SolneTraPermission.CanViewVatModule);
            CanFinaliseVatPeriod = permissionService.HasPermission(SolneTraPermission.CanFinaliseVatPeriod);
            CanPrintVatPeriod = permissionService.HasPermission(SolneTraPermission.CanPrintVatPeriod);
            CanImportVatPeriod = permissionService.HasPermission(SolneTraPermission.CanImportVatPeriod);
            CanBulkImportVatPeriods = permissionService.HasPermission(SolneTraPermission.CanBulkImportVatPeriods);
        }
    }
}
