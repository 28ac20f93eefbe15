/*
 * Holds the current role, its permission ids and module visibility, filled either from the
 * database by user id or as a fixed anonymous role. HasPermission and CanViewModule read this
 * shared state, so they reflect a user only after one of the load methods has run. Role loading
 * takes a nullable role id: a value loads that role's permission ids, while null marks the
 * instance a system administrator that passes every check. The factory methods return separate
 * instances for a given role and leave this instance's state untouched.
 */
namespace SolneTra.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Domain.Interfaces;
    using Domain;
    using Domain.Interfaces.Services;
    using Common.UI.Events;

    [Export(typeof(IPermissionService))]
    public class PermissionService : IPermissionService
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ILicenceService licenceService;
        /// <summary>
        /// Null until a load runs; HasPermission treats null as holding no permissions.
        /// </summary>
        private List<SolneTraPermission> permissions;
        /// <summary>
        /// Set only when role loading receives a null role id, and then HasPermission answers true
        /// for every permission.
        /// </summary>
        private bool isSystemAdmin;

        public bool CanNavigateToHomePage { get; private set; } = true;

        /// <summary>
        /// Licence type mapped to a visible flag; a type with no entry counts as not viewable.
        /// </summary>
        private readonly Dictionary<LicenceType, bool> viewableModules =
            new Dictionary<LicenceType, bool>();



        [ImportingConstructor]
        // ReSharper disable once SuggestBaseTypeForParameter
        public PermissionService(IEventAggregator eventAggregator, ILicenceService licenceService)
        {
            this.eventAggregator = eventAggregator;
            this.licenceService = licenceService;
        }

        /// <summary>
        /// Used by the factory methods, which fill instances through LoadPermissionsForRoleAsymc
        /// instead of LoadPermissionsAsync(int).
        /// </summary>
        public PermissionService()
        {
        }

        public string RoleName { get; private set; }
        public string RoleDescription { get; private set; }
        public int RoleId { get; private set; }
        public bool IsAnonymousRole { get; private set; }

        public bool HasPermission(SolneTraPermission permission)
        {
            // Example: with isSystemAdmin false and a list holding only CanAccessSystemSettings,
            // that value returns true and any other returns false.
            return this.isSystemAdmin || (this.permissions != null && this.permissions.Any(x => x == permission));
        }

        public bool CanViewModule(LicenceType licenceType)
        {
            return this.viewableModules.ContainsKey(licenceType) ? this.viewableModules[licenceType] : false;
        }

        public async Task LoadPermissionsAsync(int userId)
        {
            using (var context = new SolneTraContext())
            {
                var user = context.Users.Find(userId);
                // An unknown user id skips role loading and the event, but the module lookup below
                // still runs.
                if (user != null)
                {
                    this.CanNavigateToHomePage = true;
                    this.IsAnonymousRole = false;
                    // The user's RoleId may be null, which makes this instance a system
                    // administrator in the private overload.
                    await this.LoadPermissionsAsync(context, user.RoleId);
                    // A null RoleId is published as 0.
                    await this.eventAggregator.PublishOnUIThreadAsync(new UserPermissionsLoadedEvent(user.RoleId.GetValueOrDefault(), this.RoleName, this.RoleDescription));
                }
            }

            // The list is cleared first so modules from an earlier user never carry over. Only the
            // VAT module is tracked.
            this.viewableModules.Clear();
            this.viewableModules.Add(LicenceType.VAT, 
                await this.licenceService.HasLicenceToViewModuleAsync(LicenceType.VAT, userId));
        }

        public void LoadPermissionsForAnonymousRole()
        {
            // Unlike the null-role path, isSystemAdmin is not set here, so HasPermission answers
            // from the list below.
            this.RoleName = "System Administrator";
            this.RoleDescription = "A super user that has all permissions (this role can not be deleted or amended)";
            this.CanNavigateToHomePage = false;
            this.IsAnonymousRole = true;
            this.permissions = new List<SolneTraPermission>()
                                   {
                                       SolneTraPermission.CanAccessPermissionSettings,
                                       SolneTraPermission.CanAccessPermissionSettings,
                                       SolneTraPermission.CanAccessPermissionSettings,
                                       SolneTraPermission.CanAccessSystemSettings
            };
            
            this.viewableModules.Clear();
            // The anonymous role may always view the VAT module, with no
            // licence lookup.
            this.viewableModules.Add(LicenceType.VAT, true);
        }

        public async Task<IPermissionService> GetPermissionServiceForRoleAsync(int? roleId)
        {
            // A fresh instance, so loading another role does not alter this service.
            var permissionService = new PermissionService();
            await permissionService.LoadPermissionsForRoleAsymc(roleId);
            return permissionService;
        }

        public async Task<IPermissionService> DuplicatePermissionServiceForRoleAsync(int roleId)
        {
            // -1 maps to null, which loads the system administrator role; the cast holds because
            // the method above returns a PermissionService, and ClearRoleDetails then blanks name,
            // description and id so the copy keeps only its permissions.
            var ps = await this.GetPermissionServiceForRoleAsync(roleId == -1 ? null : (int?)roleId);
            ((PermissionService)ps).ClearRoleDetails();
            return ps;
        }

        public IPermissionService GetNewPermissionService()
        {
            return new PermissionService();
        }

        private async Task LoadPermissionsAsync(SolneTraContext context, int? roleId)
        {
            // A null context leaves all state unchanged.
            if (context != null)
            {
                if (roleId.HasValue)
                {
                    // Found roles clear isSystemAdmin, so a service reused across roles stops
                    // passing every check.
                    var role = await context.Roles.FirstOrDefaultAsync(x => x.Id == roleId.Value).ConfigureAwait(false);
                    if (role != null)
                    {
                        this.RoleId = roleId.Value;
                        this.isSystemAdmin = false;
                        this.RoleName = role.Name;
                        this.RoleDescription = role.Description;

                        var permissionsAssigned = await context.RolePermissions.Where(x => x.RoleId == roleId.Value)
                                                              .Select(x => x.PermissionId).ToListAsync()
                                                              .ConfigureAwait(false);
                        this.permissions = permissionsAssigned;
                    }
                    else
                    {
                        // A role id with no matching row throws before any field is changed.
                        throw new InvalidOperationException("Role details not found.");
                    }

                    // Returning here keeps the administrator defaults below for a null role id
                    // only.
                    return;
                }

                // RoleId and the permission list stay as they were; isSystemAdmin alone makes
                // every check pass.
                this.RoleName = "System Administrator";
                this.RoleDescription = "A super user that has all permissions (this role can not be deleted or amended)";
                this.isSystemAdmin = true;
            }
        }

        internal async Task LoadPermissionsForRoleAsymc(int? roleId)
        {
            // The context is disposed only after the awaited load finishes.
            using (var context = new SolneTraContext())
            {
                await LoadPermissionsAsync(context, roleId);
            }
        }

        internal void ClearRoleDetails()
        {
            // Permissions and isSystemAdmin are kept; only the role's identity is blanked.
            this.RoleName = string.Empty;
            this.RoleDescription = string.Empty;
            this.RoleId = 0;
        }
    }
}
