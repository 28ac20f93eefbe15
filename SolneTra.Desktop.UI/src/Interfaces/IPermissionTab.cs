/*
 * Describes a tab with an order, a settable read-only flag and permission service, and a query for
 * its selected permissions.
 */
using System.Collections.Generic;
using SolneTra.Domain;

namespace SolneTra.Desktop.UI.Interfaces
{
    interface IPermissionTab
    {
        int TabOrder { get; }

        bool IsReadOnly { get; set; }

        IEnumerable<SolneTraPermission> GetSelectedPermissions();

        Domain.Interfaces.IPermissionService PermissionService { get; set; }
    }
}
