/*
 * A settings tab that lists users and roles and offers the actions on them: add, duplicate, view
 * and delete roles; add, delete, lock, unlock and re-assign users. Both lists load asynchronously
 * inside NotifyTaskCompletion wrappers, and a reload replaces the whole wrapper. The shared
 * PermissionContainerViewModel is reused as a dialog. Each role action gives it a role-specific
 * permission service, shows it, then restores the injected permissionService and clears
 * IsRolePermissions. The Can… properties are guards re-raised whenever the selection changes, and
 * each action checks its condition again before acting.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.Model;
using SolneTra.Desktop.UI.ViewModels.Permissions;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    [Export(typeof(ISettingTab))]
    class UserSettingsViewModel : Screen, ISettingTab
    {
        private readonly IDataRepository dataRepository;
        private readonly IPermissionService permissionService;
        private readonly IMessagingService messagingService;

        /// <summary>
        /// One container instance is shared across all role dialogs, so every role action must
        /// restore its service afterwards to leave it in its default state.
        /// </summary>
        private readonly PermissionContainerViewModel permissions;
        private readonly IMailManager mailManager;

        /// <summary>
        /// Replaced, not refilled, whenever roles are reloaded. Bindings follow the new wrapper
        /// through the notification raised by Roles.
        /// </summary>
        private NotifyTaskCompletion<BindableCollection<RoleEntity>> roles;

        private RoleEntity selectedRole;

        private NotifyTaskCompletion<BindableCollection<UserModel>> users;

        private UserModel selectedUser;

        [ImportingConstructor]
        public UserSettingsViewModel(IDataRepository dataRepository, IPermissionService permissionService, IMessagingService messagingService, PermissionContainerViewModel permissions, IMailManager mailManager)
        {
            DisplayName = "Users/Roles";

            this.dataRepository = dataRepository;
            this.permissionService = permissionService;
            this.messagingService = messagingService;
            this.permissions = permissions;
            this.mailManager = mailManager;

            Initialise();
        }


        private void Initialise()
        {
            // SelectedRole is cleared here so that CanDeleteRoleAsync and CanViewPermissionsAsync raise
            // change notifications with nothing selected.
            SelectedRole = null;
            // Both loads start here without being awaited and run independently, each fetching all
            // roles on its own.
            Roles = new NotifyTaskCompletion<BindableCollection<RoleEntity>>(GetRolesData());
            Users = new NotifyTaskCompletion<BindableCollection<UserModel>>(GetUsersData());
        }

        private async Task<BindableCollection<RoleEntity>> GetRolesData()
        {
            return new BindableCollection<RoleEntity>(await dataRepository.Users.GetAllRolesAsync());
        }

        /// <summary>
        /// Role names are resolved per user. A null RoleId gives "System Administrator", and a
        /// RoleId matching no loaded role gives "-". For example, a user with RoleId 5 among roles
        /// 3 and 5 gets role 5's name. The last-login text is awaited one user at a time, so there
        /// is one extra repository call per user.
        /// </summary>
        private async Task<BindableCollection<UserModel>> GetUsersData()
        {
            var allRoles = await dataRepository.Users.GetAllRolesAsync();
            var users = await dataRepository.Users.GetAllUsersAsync();

            var allUsers = new List<UserModel>();
            foreach (var user in users)
            {
                var roleName = "-";
                if (user.RoleId.HasValue)
                {
                    var role = allRoles.FirstOrDefault(x => x.Id == user.RoleId);
                    if (role != null)
                        roleName = role.Name;
                }
                else
                //System Admin
                {
                    roleName = "System Administrator";
                }

                allUsers.Add(new UserModel(user, await GetLastLoggedIn(user.Id), roleName));
            }

            return new BindableCollection<UserModel>(allUsers);
        }

        /// <summary>
        /// Maps the result to text: null gives "Never", DateTime.MinValue gives "Now", and any
        /// other time is formatted as day/month/year with a 24-hour clock.
        /// </summary>
        private async Task<string> GetLastLoggedIn(int userId)
        {
            var result = await dataRepository.Users.GetLastLoggedInTimeAsync(userId);

            if (result.HasValue)
            {
                if (result.Value == DateTime.MinValue)
                {
                    //Current logged in user
                    return "Now";
                }
                else
                {
                    return result.Value.ToString("dd/MM/yyyy HH:mm:ss");
                }
            }
            else
            {
                return "Never";
            }
        }

        public NotifyTaskCompletion<BindableCollection<RoleEntity>> Roles
        {
            get { return roles; }
            private set
            {
                roles = value;
                NotifyOfPropertyChange(() => Roles);
            }
        }

        public NotifyTaskCompletion<BindableCollection<UserModel>> Users
        {
            get { return users; }
            private set
            {
                users = value;
                NotifyOfPropertyChange(() => Users);
            }
        }


        /// <summary>
        /// The setter raises notifications even when the value is unchanged. It also re-raises both
        /// role guards, which keeps the role buttons in step with the selection.
        /// </summary>
        public RoleEntity SelectedRole
        {
            get { return selectedRole; }
            set
            {
                selectedRole = value;
                NotifyOfPropertyChange(() => SelectedRole);
                NotifyOfPropertyChange(() => CanDeleteRoleAsync);
                NotifyOfPropertyChange(() => CanViewPermissionsAsync);
            }
        }

        public UserModel SelectedUser
        {
            get { return selectedUser; }
            set
            {
                selectedUser = value;
                NotifyOfPropertyChange(() => SelectedUser);
                NotifyOfPropertyChange(() => CanDeleteUserAsync);
            }
        }

        /// <summary>
        /// The role with Id -1 can never be deleted. ViewPermissionsAsync shows that role read-only
        /// and asks for its service with a null id.
        /// </summary>
        public bool CanDeleteRoleAsync
        {
            get
            {
                return selectedRole != null && selectedRole.Id != -1;
            }
        }

        /// <summary>
        /// LoggedInUser is read on every evaluation, so the signed-in user can never delete their
        /// own account. Lock and unlock apply the same rule.
        /// </summary>
        public bool CanDeleteUserAsync
        {
            get
            {
                return selectedUser != null && selectedUser.Id != dataRepository.Users.LoggedInUser.Id;
            }
        }

        public bool CanViewPermissionsAsync
        {
            get
            {
                return selectedRole != null;
            }
        }

        /// <summary>
        /// The guard repeats CanDeleteRoleAsync, because the action can also be called while that
        /// property is false.
        /// </summary>
        public async Task DeleteRoleAsync()
        {
            if (selectedRole != null && selectedRole.Id != -1)
                try
                {
                    //Confirm the user wishes to proceed
                    if (messagingService.ShowMessage(
                        "Are you sure you wish to delete the selected role?",
                        DialogType.Question) == DialogResponse.Yes)
                    {
                        //Delete the role
                        await dataRepository.Users.DeleteRoleAsync(selectedRole.Id);

                        //Remove from the data grid
                        roles.Result.Remove(selectedRole);
                        // Removing from the BindableCollection already updates the grid; Roles is
                        // raised again and the selection cleared so the guards turn false.
                        NotifyOfPropertyChange(() => Roles);
                        SelectedRole = null;

                        messagingService.ShowMessage("Role successfully deleted", DialogType.Message);
                    }
                }
                catch (Exception ex)
                {
                    messagingService.DisplayException(ex);
                }
        }

        /// <summary>
        /// If the repository delete throws, the exception is shown and the user stays in the list.
        /// </summary>
        public async Task DeleteUserAsync()
        {
            if (selectedUser != null && selectedUser.Id != dataRepository.Users.LoggedInUser.Id)
                try
                {
                    //Confirm the user wishes to proceed
                    if (messagingService.ShowMessage(
                        "Are you sure you wish to delete the selected user?",
                        DialogType.Question) == DialogResponse.Yes)
                    {
                        //Delete the user
                        await dataRepository.Users.DeleteUserAsync(selectedUser.Id);

                        //Remove from the data grid
                        Users.Result.Remove(selectedUser);
                        SelectedUser = null;

                        messagingService.ShowMessage("User account successfully deleted", DialogType.Message);
                    }
                }
                catch (Exception ex)
                {
                    messagingService.DisplayException(ex);
                }
        }

        /// <summary>
        /// The event's source is expected to be a menu item whose CommandParameter carries the
        /// target RoleEntity. The user is asked to confirm before the role and selection are
        /// checked, and after a change the whole user list is reloaded to pick up the new role
        /// name.
        /// </summary>
        public async Task ChangeUserRole(RoutedEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                var menuItem = eventArgs.OriginalSource as System.Windows.Controls.MenuItem;
                var role = menuItem.CommandParameter as RoleEntity;

                //Confirm the user wishes to proceed
                if (messagingService.ShowMessage(
                        "Are you sure you wish to update the role of the selected user?",
                        DialogType.Question) == DialogResponse.Yes)
                {
                    try
                    {
                        if (role != null && SelectedUser != null)
                        {
                            await dataRepository.Users.ChangeUserRoleAsync(SelectedUser.Id, role.Id);

                            //Refresh the users
                            Users = new NotifyTaskCompletion<BindableCollection<UserModel>>(GetUsersData());

                        }
                    }
                    catch (Exception ex)
                    {
                        messagingService.DisplayException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// A true dialog result comes from the container's SaveAsync closing its parent with true.
        /// The restore after the dialog runs whether or not the role was saved.
        /// </summary>
        public void AddRole()
        {
            //Create a new role
            var newRolePermissionService = permissionService.GetNewPermissionService();

            permissions.SetPermissionService(newRolePermissionService);

            permissions.SetReadonlyState(false);
            permissions.IsRolePermissions = true;

            if (messagingService.DisplayDialog(permissions)==true)
            {
                //Refresh roles
                Roles = new NotifyTaskCompletion<BindableCollection<RoleEntity>>(GetRolesData());

                SelectedRole = null;
                NotifyOfPropertyChange(() => Roles);
                messagingService.ShowMessage("Role successfully created.", DialogType.Message);
            }

            //Restore from copy.
            permissions.SetPermissionService(permissionService);

            permissions.IsRolePermissions = false;
        }

        public void AddUser()
        {
            // The role list is copied from the loaded roles, so the new-user dialog offers only
            // roles present when it opens.
            var vm = new CreateNewUserViewModel(dataRepository, messagingService, mailManager, Roles.Result.ToList());
            if (messagingService.DisplayDialog(vm)==true)
            {
                Users = new NotifyTaskCompletion<BindableCollection<UserModel>>(GetUsersData());

                SelectedUser = null;
                messagingService.ShowMessage("User account successfully created.", DialogType.Message);
            }
        }

        /// <summary>
        /// When the repository returns no duplicate, no dialog is shown. When a duplicate is saved,
        /// roles are reloaded but no success message is shown, unlike AddRole.
        /// </summary>
        public async Task DuplicateRoleAsync()
        {
            if (SelectedRole != null)
            {
                var duplicatePermissionService = await permissionService.DuplicatePermissionServiceForRoleAsync(SelectedRole.Id);

                if (duplicatePermissionService != null)
                {
                    //Set the duplicates as the permissions config grid
                    permissions.SetPermissionService(duplicatePermissionService);

                    permissions.SetReadonlyState(false);
                    permissions.IsRolePermissions = true;

                    if (messagingService.DisplayDialog(permissions) == true)
                    {
                        Roles = new NotifyTaskCompletion<BindableCollection<RoleEntity>>(GetRolesData());
                        SelectedRole = null;
                    }

                    //Restore from copy.
                    permissions.SetPermissionService(permissionService);

                    permissions.IsRolePermissions = false;
                }
            }
        }

        /// <summary>
        /// The role with Id -1 is requested with a null id and opened read-only, while every other
        /// role is editable. The dialog result is ignored because any save happens inside the
        /// container itself, and the default service is restored afterwards.
        /// </summary>
        public async Task ViewPermissionsAsync()
        {
            if (selectedRole != null)
            {
                var rolePermissionService = await permissionService.GetPermissionServiceForRoleAsync(selectedRole.Id != -1
                    ? selectedRole.Id : (int?)null);
                permissions.SetPermissionService(rolePermissionService);
                permissions.SetReadonlyState(selectedRole.Id != -1 ? false : true);
                permissions.IsRolePermissions = true;
                messagingService.DisplayDialog(permissions);

                permissions.SetPermissionService(permissionService);
                permissions.IsRolePermissions = false;
            }
        }

        public async Task UnLockAccountAsync()
        {
            if (selectedUser != null && selectedUser.Id != dataRepository.Users.LoggedInUser.Id)
            {
                if (messagingService.ShowMessage("Are you sure you wish to unlock the selected user account? Once unlocked the user will gain access to the system.", DialogType.Question) == DialogResponse.Yes)
                {
                    await dataRepository.Users.SetUserAccountStatusAsync(SelectedUser.Id,
                        AccountStatus.Active);

                    // The local model is updated to match the stored status instead of reloading
                    // every user.
                    SelectedUser.AccountStatus = AccountStatus.Active;

                    NotifyOfPropertyChange(() => SelectedUser);
                    // Refresh on the BindableCollection makes the grid redraw rows so the new
                    // status is shown.
                    Users.Result.Refresh();
                }
            }
        }

        public async Task LockAccountAsync()
        {
            if (selectedUser != null && selectedUser.Id != dataRepository.Users.LoggedInUser.Id)
            {
                if (messagingService.ShowMessage("Are you sure you wish to lock the selected user account? Once locked the user will no longer be able to access the system.", DialogType.Question) == DialogResponse.Yes)
                {
                    await dataRepository.Users.SetUserAccountStatusAsync(SelectedUser.Id,
                        AccountStatus.Locked);

                    // Updated locally to match the stored status, as in UnLockAccountAsync.
                    SelectedUser.AccountStatus = AccountStatus.Locked;

                    NotifyOfPropertyChange(() => SelectedUser);
                    Users.Result.Refresh();
                }
            }
        }

        /// <summary>
        /// Completes immediately with nothing to save, because every action on this tab writes its
        /// change as soon as it runs.
        /// </summary>
        public Task SaveDetailsAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Identifies this tab among the settings tabs.
        /// </summary>
        public int TabId => 2;
    }
}
