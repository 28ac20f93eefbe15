/*
 * Role-based permission checks. Permissions are loaded for a user id or for the anonymous role,
 * then queried by SolneTraPermission or by LicenceType. Further instances can be obtained for a
 * given role, as a duplicate of a role, or as a new service.
 */
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface IPermissionService
    {
        Task LoadPermissionsAsync(int userId);
        void LoadPermissionsForAnonymousRole();
        int RoleId { get; }
        string RoleName { get;  }
        string RoleDescription { get;  }
        /// <summary>
        /// roleId is nullable, so it can be called without a role.
        /// </summary>
        Task<IPermissionService> GetPermissionServiceForRoleAsync(int? roleId);
        Task<IPermissionService> DuplicatePermissionServiceForRoleAsync(int roleId);
        IPermissionService GetNewPermissionService();

        bool HasPermission(SolneTraPermission permission);
        bool CanNavigateToHomePage { get; }
        bool IsAnonymousRole { get;  }
        bool CanViewModule(LicenceType licenceType);
    }
}
