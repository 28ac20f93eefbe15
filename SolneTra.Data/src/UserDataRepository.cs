/*
 * Stores and reads user accounts, roles and role permissions, sign-in sessions, remembered machine
 * profiles, recent items and known devices through Entity Framework, and most methods open their
 * own short-lived SolneTraContext. The repository also keeps state for the running process:
 * LoggedInUser and Session are set by SignInAsync or SignInAnonymouslyAsync and cleared by
 * SignOutAsync, and the password, delete, recent-item and email-check code reads LoggedInUser. A
 * password sign-in runs in a fixed order: licence check, password comparison, optional
 * remembered-profile update, session row, system-user row, then permission loading. A null RoleId
 * stands for the built-in System Administrator role, which callers see as role id -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using SolneTra.Data;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;

namespace SolneTra.Data
{
    /// <summary>
    /// User CRUD operations
    /// </summary>
    class UserDataRepository : RepositoryBase, IUserDataRepository
    {
        #region Private Fields

        /// <summary>
        /// Loads the permission set for the signed-in user at the end of a password sign-in, or the
        /// anonymous permissions in SignInAnonymouslyAsync.
        /// </summary>
        private IPermissionService permissionService;
        /// <summary>
        /// Asked during sign-in whether the found user may sign in under the current licence
        /// limits; this runs before the password is compared.
        /// </summary>
        private ILicenceService licenceService;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates new instance of the user data repository
        /// </summary>
        [ImportingConstructor]
        public UserDataRepository(AuditDetails auditDetails, IPermissionService permissionService, ILicenceService licenceService): base(auditDetails)
        {
            // Placeholder session so Session is not null before anyone signs in; its UserId of -1
            // is the same id SignInAnonymouslyAsync gives its synthetic user. CreateSessionAsync
            // replaces it and EndSessionAsync sets it to null.
            Session = new UserSessionEntity() { UserId = -1 };
            this.permissionService = permissionService;
            this.licenceService = licenceService;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Logged in user
        /// </summary>
        public UserEntity LoggedInUser { get; private set; }
        /// <summary>
        /// User sessiom
        /// </summary>
        public UserSessionEntity Session { get; private set; }

        #endregion

        #region Public Members

        /// <summary>
        /// Inserts a new user after making sure no other non-deleted account has the same email; a
        /// null user skips the database and is returned as null.
        /// </summary>
        public async Task<UserEntity> AddNewUserAsync(UserEntity user)
        {
            try
            {
                if (user != null)
                {
                    using (var context = new SolneTraContext(auditDetails))
                    {
                        // Runs before Add so a duplicate email throws DataValidationException and
                        // nothing is inserted or saved.
                        await CheckIfEmailAddrerssIsInUseAsync(context, user.Email);
                        
                        context.Users.Add(user);
                        // The insert is written here; the same instance passed in is what the
                        // method returns.
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the duplicate-email validation exception, is handed to
                // ManageException from RepositoryBase instead of leaving this method directly.
                ManageException(ex);
            }
            return user;
        }

        /// <summary>
        /// Saves every column of a detached user entity, after checking that the email is not used
        /// by a different non-deleted account.
        /// </summary>
        public async Task<UserEntity> UpdateUserAsync(UserEntity user)
        {
            try
            {
                if (user != null)
                {
                    using (var context = new SolneTraContext(auditDetails))
                    {
                        // Passing user.Id excludes this user's own row, so saving an unchanged
                        // email does not count as a clash.
                        await CheckIfEmailAddrerssIsInUseAsync(context, user.Email, user.Id);

                        // Marking the whole entry Modified writes every mapped column from the
                        // passed object, including Password, so the caller must supply a fully
                        // populated user.
                        context.Entry(user).State = System.Data.Entity.EntityState.Modified;
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
            return user;
        }

        /// <summary>
        /// Stores a new password hash for the given user, or for the signed-in user when no id is
        /// passed.
        /// </summary>
        public async Task UpdateUserPasswordAsync(SecureString password, int? userId = null)
        {
            try
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    // An explicit userId always wins; the signed-in user is only a fallback. If
                    // neither exists, userId.Value below throws InvalidOperationException, which
                    // the catch passes to ManageException.
                    if (!userId.HasValue && LoggedInUser != null)
                    {
                        userId = LoggedInUser.Id;
                    }

                    // An unknown id finds no row and the method returns without saving anything.
                    var user = await context.Users.FindAsync(userId.Value);

                    if (user != null)
                    {
                        // The stored hash is computed from the password and the user id, which is
                        // why the id must be resolved before hashing; SignInInternalAsync hashes
                        // with the same id when comparing.
                        user.Password = password.PasswordHash(userId.Value);

                        // Only the Password column is flagged, so the other columns of the loaded
                        // row are not rewritten.
                        context.Entry(user).Property(x => x.Password).IsModified =  true;
                        
                        await context.SaveChangesAsync().ConfigureAwait(false);

                        // Keeps the in-memory LoggedInUser in step with the database when users
                        // change their own password, so later reads of LoggedInUser.Password match
                        // the stored hash.
                        if (LoggedInUser != null)
                        {
                            if (userId == LoggedInUser.Id)
                            {
                                LoggedInUser.Password = user.Password;
                            }
                        }
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
        }

        /// <summary>
        /// Activates an account and clears its verification code in the same save; an unknown id
        /// does nothing.
        /// </summary>
        public async Task UpdateAccountStatusToActiveAsync(int userId)
        {
            try
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    var user = await context.Users.FindAsync(userId);

                    if (user != null)
                    {
                        user.AccountStatus = AccountStatus.Active;
                        // Clearing the code alongside activation leaves nothing left to verify
                        // once the account is active.
                        user.VerificationCode = string.Empty;

                        context.Entry(user).Property(x => x.AccountStatus).IsModified = true;
                        context.Entry(user).Property(x => x.VerificationCode).IsModified = true;

                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
        }

        /// <summary>
        /// Replaces the stored verification code of one user, flagging only that column; an unknown
        /// id does nothing.
        /// </summary>
        public async Task UpdateVerificationKeyAsync(int userId, string verificationKey)
        {
            try
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    var user = await context.Users.FindAsync(userId);

                    if (user != null)
                    {
                        user.VerificationCode = verificationKey;
                        context.Entry(user).Property(x => x.VerificationCode).IsModified = true;
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
        }

        /// <summary>
        /// Removes the specified user from the database
        /// </summary>
        /// <param name="userId">User id</param>
        public async Task DeleteUserAsync(int userId)
        {
            try
            {
                // The currently signed-in account can't be deleted, so this check needs
                // LoggedInUser to be set; the validation exception goes to ManageException like
                // every other failure here.
                if (userId == LoggedInUser.Id)
                {
                    DataValidation de = new DataValidation("User", "You cannot delete the selected user because the account is currently in use");
                    throw new DataValidationException(new List<DataValidation>() { de });
                }

                using (var context = new SolneTraContext(auditDetails))
                {
                    var user = await context.Users.FindAsync(userId);

                    if(user != null)
                    { 
                        // Only administrators (null RoleId) need the last-of-its-kind check. The
                        // count includes the user being deleted, so a result of 1 means this is
                        // the only one: with two non-deleted administrators the count is 2 and the
                        // delete goes ahead.
                        if (user.RoleId == null)
                        {
                            bool isLastOfItsKind = await context.Users.CountAsync(x => x.RoleId == null && x.AccountStatus != AccountStatus.Deleted) == 1;

                            if (isLastOfItsKind)
                            {
                                throw new InvalidOperationException("You cannot delete the selected account because you must have at least one account with the ‘System Administrator’ role");
                            }
                        }

                        // Deletion is soft: the row stays, with Deleted status and a renamed
                        // email.
                        user.AccountStatus = AccountStatus.Deleted;
                        // Prefixing the email with a DateTime.Now stamp and "_D_" stops the old
                        // address from matching the email lookups in sign-in, GetUserByEmailAsync
                        // and IsEmailAlreadyUsed, so the address can be used again by a new
                        // account.
                        user.Email = $"{DateTime.Now.ToString("ddMMyymmhhmmss")}_D_{user.Email}";

                        context.Entry(user).Property(x => x.AccountStatus).IsModified = true;
                        context.Entry(user).Property(x => x.Email).IsModified = true;

                        //remove from machine map
                        var machineMaps = context.MachineToUserMap.Where(x => x.UserId == userId);

                        // Any() runs its own query; RemoveRange then loads the matching rows and
                        // marks them for deletion in this context.
                        if (machineMaps.Any())
                        {
                            context.MachineToUserMap.RemoveRange(machineMaps);
                        }

                        //remove recent items
                        var recentItems = context.UserRecents.Where(x => x.UserId == userId);

                        if (recentItems.Any())
                        {
                            context.UserRecents.RemoveRange(recentItems);
                        }
                        
                        // The status change, the email rename and the removal of machine profiles
                        // and recent items are all written in this single save.
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
        }

        /// <summary>
        /// Sets the user account status
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="status">Account Status</param>
        public async Task SetUserAccountStatusAsync(int userId, AccountStatus status)
        {
            try
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    var user = await context.Users.FindAsync(userId);

                    // Skips the save when the status already matches, so repeated calls with the
                    // same status write nothing.
                    if (user != null && user.AccountStatus != status)
                    {
                        user.AccountStatus = status;

                        context.Entry(user).Property(x => x.AccountStatus).IsModified = true;

                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
        }

        /// <summary>
        /// Returns a list of all users
        /// </summary>
        public async Task<IEnumerable<UserEntity>> GetAllUsersAsync()
        {
            // Lists every non-deleted user sorted by display name; deleted accounts stay in the
            // table but are filtered out here.
            using (var context = new SolneTraContext())
            {
                return await context.Users.Where(x => x.AccountStatus != AccountStatus.Deleted).OrderBy(x => x.DisplayName).ToListAsync().ConfigureAwait(false);
            }                
        }

        /// <summary>
        /// Gets the last time the specified user logged in
        /// </summary>
        /// <param name="userId">User id</param>
        public async Task<DateTime?> GetLastLoggedInTimeAsync(int userId)
        {
            // Stays null when the user has no session rows.
            DateTime? lastLoggedIn = null;

            using (var context = new SolneTraContext())
            {
                var session = await context.UserSessions
                                    .Where(x => x.UserId == userId)
                                    .OrderByDescending(x => x.SessionStart)
                                    .FirstOrDefaultAsync()
                                    .ConfigureAwait(false);

                if (session != null)
                {
                    // Takes SessionEnd of the session with the latest SessionStart, so the result
                    // is null when that session has not been ended by EndSessionAsync.
                    lastLoggedIn = session.SessionEnd;
                }
            }

            return lastLoggedIn;
        }

        /// <summary>
        /// Returns the last user that logged in on the specified machine
        /// </summary>
        /// <param name="machineName">Machine name</param>
        public async Task<UserEntity> GetLastUserOnThisMachineAsync(string machineName)
        {
            UserEntity user = null;

            using (var context = new SolneTraContext())
            {
                // Machine names are matched ignoring case by lowering both sides; only the first
                // matching profile is used.
                MachineToUserMapEntity map = context.MachineToUserMap.FirstOrDefault(x => x.MachineName.ToLower() == machineName.ToLower());

                if (map != null)
                {
                    user = await context.Users.FirstOrDefaultAsync(x => x.Id == map.UserId);

                    // A remembered profile that points at a soft-deleted account is treated as no
                    // remembered user.
                    if (user.AccountStatus == AccountStatus.Deleted)
                    {
                        user = null;
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Returns the user using the specified email address
        /// </summary>
        /// <param name="email">Email address</param>
        public async Task<UserEntity> GetUserByEmailAsync(string email)
        {
            using (var context = new SolneTraContext())
            {
                // Matches ignoring case and includes deleted accounts, though their renamed emails
                // no longer match the original address.
                return await context.Users.FirstOrDefaultAsync(x => x.Email.ToLower() == email.ToLower()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the user name of the specified user id
        /// </summary>
        /// <param name="userId">User id</param>
        public async Task<string> GetUserDisplayNameAsync(int userId)
        {
            using (var context = new SolneTraContext())
            {
                // FindAsync looks up by primary key, so userId is matched against the user's key.
                var user = await context.Users.FindAsync(userId).ConfigureAwait(false);

                if (user != null)
                {
                    return user.DisplayName;
                }
            }

            // An unknown id gives an empty string rather than null.
            return string.Empty;
        }

        /// <summary>
        /// Deletes the remembered user profile for the specified machine name
        /// </summary>
        /// <param name="machineName">Machine name</param>
        public async Task DeletetLastUserOnThisMachineAsync(string machineName)
        {
            using (var context = new SolneTraContext())
            {
                // Removes only the first profile whose machine name matches ignoring case; with no
                // match nothing is saved.
                MachineToUserMapEntity map = context.MachineToUserMap.FirstOrDefault(x => x.MachineName.ToLower() == machineName.ToLower());

                if (map != null)
                {
                    context.MachineToUserMap.Remove(map);

                    await context.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Validates the users login details
        /// </summary>
        /// <param name="email">Email address</param>
        /// <param name="password">Password</param>
        /// <param name="machineName">Machine name</param>
        /// <param name="rememberProfile">true to remember the profile, false to remember no profile and null to make no change</param>
        public async Task<UserEntity> SignInAsync(string email, SecureString password, string machineName, bool? rememberProfile = null)
        {
            // Validates arguments before any database work; all three failures are
            // ArgumentException naming the bad parameter.
            if (String.IsNullOrEmpty(email))
            {
                throw new ArgumentException("The email address is a required parameter.", "email");
            }

            // A machine name is only needed when the remembered profile will change. Example:
            // rememberProfile null with an empty machine name passes; rememberProfile false with
            // an empty name throws.
            if (String.IsNullOrEmpty(machineName) && rememberProfile.HasValue)
            {
                throw new ArgumentException("The machine name is a required parameter.", "machineName");
            }

            if (password == null)
            {
                throw new ArgumentException("The password can not be null.", "password");
            }

            return await SignInInternalAsync(email, password, machineName, rememberProfile);
        }

        /// <summary>
        /// Signs in the user to the application
        /// </summary>
        /// <param name="email">Email address</param>
        /// <param name="password">Password</param>
        /// <param name="machineName">Machine name</param>
        private async Task<UserEntity> SignInInternalAsync(string email, SecureString password, string machineName, bool? rememberProfile = null)
        {
            using (var context = new SolneTraContext())
            {
                // LoggedInUser is set as soon as an account with the email is found, before the
                // licence or password is checked, and is reset to null on either failure below.
                LoggedInUser = context.Users.FirstOrDefault(x => x.Email.ToLower() == email.ToLower());

                if (LoggedInUser != null)
                {
                    // The licence limit is checked with the found user's id before the password,
                    // so an over-limit sign-in fails with ApplicationException even for a correct
                    // password.
                    if(!await licenceService.CanUserSignInWithCurrentLicenceLimits(LicenceType.VAT, LoggedInUser.Id).ConfigureAwait(false))
                    {
                        LoggedInUser = null;
                        throw new ApplicationException("You have reached your user limit on the currently active licence. Please contact support to increase your licence.");
                    }

                    // Hashes the entered password with the found user's id and compares the bytes
                    // to the stored hash; on a mismatch the method returns null.
                    if (password.PasswordHash(LoggedInUser.Id).CompareByteArrays(LoggedInUser.Password))
                    {
                        //add to remembered profiles
                        if (rememberProfile.HasValue)
                        {
                            // Remembered profiles are keyed by machine name, matched ignoring
                            // case, so each machine remembers at most the first matching row.
                            var loginProfile = await context.MachineToUserMap
                                        .FirstOrDefaultAsync(x => x.MachineName.ToLower() == machineName.ToLower());

                            // true adds a profile or points the existing one at this user; false
                            // removes any profile for the machine.
                            if (rememberProfile.Value)
                            {
                                if (loginProfile == null)
                                {
                                    context.MachineToUserMap.Add(new MachineToUserMapEntity()
                                    {
                                        MachineName = machineName,
                                        UserId = LoggedInUser.Id
                                    });
                                }
                                else
                                {
                                    loginProfile.UserId = LoggedInUser.Id;
                                }
                            }
                            else if (loginProfile != null)
                            {
                                context.MachineToUserMap.Remove(loginProfile);
                            }

                            // Profile changes are saved before the session is created, in this
                            // same context.
                            await context.SaveChangesAsync();
                        }

                        //save to session
                        await CreateSessionAsync(LoggedInUser.Id, LoggedInUser.Email, Environment.MachineName, GetLocalIPAddress());

                        //add to system users
                        await CreateSystemUserAsync(LoggedInUser.Id, LoggedInUser.Email);

                        //load the users permissions
                        await permissionService.LoadPermissionsAsync(LoggedInUser.Id);

                        // Success returns the signed-in user; a wrong password or unknown email
                        // falls through and returns null.
                        return LoggedInUser;
                    }
                    else
                    {
                        // Clearing LoggedInUser on a wrong password leaves no half-signed-in state
                        // behind.
                        LoggedInUser = null;
                    }
                }
                
                return LoggedInUser;
            }
        }
        
        /// <summary>
        /// Signs the user in anonymously
        /// </summary>
        public async Task SignInAnonymouslyAsync()
        {
            // Builds an in-memory user with id -1 and RoleId -1 that is never saved to the Users
            // table; the display name comes from the operating-system user name.
            LoggedInUser = new UserEntity() { AccountStatus = AccountStatus.Active, ColourTheme = "Blue", DisplayName = Environment.UserName, Id = -1, RoleId = -1 };

            // Records a session under id -1 using the display name in the email column; no
            // system-user row is written for anonymous sign-ins.
            await CreateSessionAsync(LoggedInUser.Id, LoggedInUser.DisplayName, Environment.MachineName, GetLocalIPAddress());

            // Anonymous permissions are loaded without a database user id.
            permissionService.LoadPermissionsForAnonymousRole();
        }

        /// <summary>
        /// Ends the user's session and signs the user out
        /// </summary>
        public async Task SignOutAsync()
        {
            // The session is closed first, even when nobody is signed in; after that Session is
            // null.
            await EndSessionAsync();

            if (LoggedInUser != null)
            {
                // Removes this user's row from the system users table before clearing the
                // in-memory user.
                await RemoveSystemUserAsync(LoggedInUser.Id);

                LoggedInUser = null;
            }
        }

        /// <summary>
        /// Returns the stored roles plus a built-in System Administrator role with id -1 that is
        /// not stored as a row; ChangeUserRoleAsync stores -1 as a null RoleId.
        /// </summary>
        public async Task<IEnumerable<RoleEntity>> GetAllRolesAsync()
        {
            using (var context = new SolneTraContext())
            {
                var roles =  await context.Roles.OrderBy(x => x.Name).ToListAsync().ConfigureAwait(false);

                //insert super role
                roles.Insert(0, new RoleEntity() { Id = -1, Name = "System Administrator", Description = "A super user that has all permissions (this role can not be deleted or amended)" });

                // The second sort by name places the built-in role in alphabetical order, so its
                // insertion at index 0 does not keep it first.
                return roles.OrderBy(x => x.Name);
            }
        }


        public async Task<IEnumerable<UserRecentItem>> GetUserRecentListAsync()
        {
            // Returns null, not an empty list, when nobody is signed in.
            if (LoggedInUser != null)
            {
                using (var context = new SolneTraContext())
                {
                    // The inner join with Clients drops recent items whose client has no matching
                    // row; the newest 12 by LastAccessed are kept, queried in the database.
                    var results = await (from u in context.UserRecents
                                         join c in context.Clients on u.ClientId equals c.Id
                                         where u.UserId == LoggedInUser.Id
                                         select new { u, c }).OrderByDescending(u => u.u.LastAccessed).Take(12).ToListAsync().ConfigureAwait(false);

                    // The projection runs in memory over the list already loaded, so enumerating
                    // the result after the context is disposed does not query the database.
                    return results.Select(x => new UserRecentItem()
                    {
                        Description = x.u.Description,
                        LastAccessed = x.u.LastAccessed,
                        ModuleType = x.u.ModuleType,
                        RelatedEntityId = x.u.RelatedEntityId,
                        SubmissionType = x.u.SubmissionType,
                        ClientId = x.c.Id,
                        ClientName = x.c.DisplayName
                    });
                }
            }

            return null;
        }

        /// <summary>
        /// Adds or refreshes one recent-item row for the signed-in user; nothing happens when
        /// nobody is signed in.
        /// </summary>
        public async Task SaveUserRecentAsync(UserRecentEntity userRecent)
        {
            if (LoggedInUser != null)
            {
                using (var context = new SolneTraContext())
                {
                    // A recent item is identified by user, SubmissionType and RelatedEntityId;
                    // ModuleType and ClientId play no part in the match.
                    var recent = await context.UserRecents.FirstOrDefaultAsync(x => x.UserId == LoggedInUser.Id && x.SubmissionType == userRecent.SubmissionType && x.RelatedEntityId == userRecent.RelatedEntityId).ConfigureAwait(false);

                    if (recent == null)
                    {
                        // The passed entity itself is given the signed-in user's id and added.
                        userRecent.UserId = LoggedInUser.Id;

                        context.UserRecents.Add(userRecent);
                    }
                    else
                    {
                        // An existing row only gets a new timestamp and description, and only
                        // those two columns are flagged.
                        recent.LastAccessed = userRecent.LastAccessed;
                        recent.Description = userRecent.Description;

                        context.Entry(recent).Property(x => x.Description).IsModified = true;
                        context.Entry(recent).Property(x => x.LastAccessed).IsModified = true;
                    }

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Deletes the specified user role from the database
        /// </summary>
        /// <param name="roleId">Role id</param>
        public async Task DeleteRoleAsync(int roleId)
        {
            // Refuses to delete a role still held by a non-deleted user; soft-deleted users with
            // the role do not block it.
            using (var context = new SolneTraContext())
            {
                //check to see users exists using role
                if (context.Users.Any(x => x.RoleId == roleId && x.AccountStatus != AccountStatus.Deleted))
                {
                    throw new InvalidOperationException("Unable to delete role as at least 1 user is assigned the role.");
                }

                // An unknown role id returns without saving.
                var role = await context.Roles.FirstOrDefaultAsync(x => x.Id == roleId);

                if (role != null)
                {
                    //remove the role permissions
                    var permissions = context.RolePermissions.Where(x => x.RoleId == roleId);
                    // Permission rows are removed along with the role and both are written in one
                    // save.
                    context.RolePermissions.RemoveRange(permissions);

                    //remove the role
                    context.Roles.Remove(role);

                    await context.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Saves the role details to the database
        /// </summary>
        /// <param name="roleId">Role id</param>
        /// <param name="roleName">Role name</param>
        /// <param name="roleDescription">Role description</param>
        /// <param name="permissions">List of permissions assigned to the role</param>
        public async Task SaveRoleDetailsAsync(int roleId, string roleName, string roleDescription, IEnumerable<SolneTraPermission> permissions)
        {
            using (var context = new SolneTraContext())
            {
                // A positive roleId updates that role; zero or a negative id creates a new role.
                if (roleId > 0)
                {
                    //update
                    var role = await context.Roles.FindAsync(roleId);

                    if (role == null)
                    {
                        // An unknown positive id returns here, so its permissions are left as they
                        // are.
                        return;
                    }

                    // The role row is only marked Modified when the name or description actually
                    // changed.
                    if (role.Name != roleName || role.Description != roleDescription)
                    {
                        role.Name = roleName;
                        role.Description = roleDescription;

                        context.Entry(role).State = System.Data.Entity.EntityState.Modified;
                    }
                }
                else
                {
                    //new
                    var newRole = new RoleEntity()
                    {
                        Name = roleName,
                        Description = roleDescription
                    };

                    context.Roles.Add(newRole);

                    // The new role is saved first so that roleId holds its stored id before
                    // permission rows refer to it.
                    await context.SaveChangesAsync();

                    roleId = newRole.Id;
                }

                //remove all current permissions
                var roleCurrentPermissions = context.RolePermissions.Where(x => x.RoleId == roleId);
                // The role's permission rows are replaced wholesale by the passed list: current
                // rows are removed and one row per passed permission is added in the final save.
                context.RolePermissions.RemoveRange(roleCurrentPermissions);

                foreach (var p in permissions)
                {
                    context.RolePermissions.Add(new RolePermissionEntity()
                    {
                        RoleId = roleId,
                        PermissionId = p
                    });
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks if any active users in the system
        /// </summary>
        public async Task<bool> HasActiveUserAsync()
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                // Pending (not yet activated) accounts count as active here, so any account that is
                // neither deleted nor in another status makes this true.
                return await context.Users.AnyAsync(x => x.AccountStatus == AccountStatus.Active || x.AccountStatus == AccountStatus.Pending).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the device row matching the name ignoring case, creating and saving a new row
        /// with a null DateRegistered when none exists, so the caller always gets a device.
        /// </summary>
        public async Task<KnownDevciceEntity> GetDeviceDetailsAsync(string deviceName)
        {
            KnownDevciceEntity rtn;

            using (var context = new SolneTraContext(auditDetails))
            {
                rtn = await context.KnownDevcices.FirstOrDefaultAsync(x => x.DeviceName.ToLower() == deviceName.ToLower()).ConfigureAwait(false);

                if (rtn == null)
                {
                    rtn = new KnownDevciceEntity() { DeviceName = deviceName, DateRegistered = null };
                    context.KnownDevcices.Add(rtn);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }

            return rtn;
        }

        /// <summary>
        /// Copies the registration date, security code and email recipient onto the device with the
        /// same key, or adds the passed entity when no such device exists.
        /// </summary>
        public async Task UpdateDeviceDetailsAsync(KnownDevciceEntity knownDevcice)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                // FindAsync looks up by primary key, so DeviceName is used here as the device key.
                var existingDevice = await context.KnownDevcices.FindAsync(knownDevcice.DeviceName);

                if (existingDevice != null)
                {
                    existingDevice.DateRegistered = knownDevcice.DateRegistered;
                    existingDevice.SecurityCode = knownDevcice.SecurityCode;
                    existingDevice.EmailSentTo = knownDevcice.EmailSentTo;

                    context.Entry(existingDevice).Property(x => x.DateRegistered).IsModified = true;
                    context.Entry(existingDevice).Property(x => x.SecurityCode).IsModified = true;
                    context.Entry(existingDevice).Property(x => x.EmailSentTo).IsModified = true;
                }
                else
                {
                    context.KnownDevcices.Add(knownDevcice);
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Synchronous update of one device's DeviceId, looked up by key; an unknown name writes
        /// nothing.
        /// </summary>
        public void UpdateDeviceId(string deviceName, string deviceId)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                var existingDevice = context.KnownDevcices.Find(deviceName);

                if (existingDevice != null)
                {
                    existingDevice.DeviceId = deviceId;
                    context.Entry(existingDevice).Property(x => x.DeviceId).IsModified = true;
                    context.SaveChanges();
                }
            }
        }

        public async Task DeleteDeviceDetailsAsync(string deviceName)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                // Removes every device whose name matches ignoring case; with no match the save
                // writes nothing.
                var existingDevice = context.KnownDevcices.Where(x => x.DeviceName.ToLower() == deviceName.ToLower());
                context.KnownDevcices.RemoveRange(existingDevice);
                await context.SaveChangesAsync().ConfigureAwait(false);
                   
            }
        }

        public async Task<bool> IsEmailAlreadyUsed(string email)
        {
            using (var context = new SolneTraContext(auditDetails))
            {
                // Unlike CheckIfEmailAddrerssIsInUseAsync, this counts deleted accounts too and
                // excludes no user.
                return await context.Users.AnyAsync(x => x.Email.ToLower() == email.ToLower());
            }
        }

       /// <summary>
       /// Moves a user to another role, where -1 means the built-in System Administrator role and
       /// is stored as a null RoleId.
       /// </summary>
       public async Task ChangeUserRoleAsync(int userId, int newRoleId)
        {
            try
            {
                using (var context = new SolneTraContext(auditDetails))
                {
                    var user = await context.Users.FindAsync(userId);

                    if (user != null)
                    {
                        // Assigning the same numeric role again returns without writing.
                        if (user.RoleId == newRoleId)
                        {
                            return;
                        }

                        // Leaving the administrator role is refused when this user is the only
                        // non-deleted administrator, the same count-equals-one rule used when
                        // deleting.
                        if (user.RoleId == null)
                        {
                            bool isLastOfItsKind = await context.Users.CountAsync(x => x.RoleId == null && x.AccountStatus != AccountStatus.Deleted) == 1;

                            if (isLastOfItsKind)
                            {
                                throw new InvalidOperationException("You cannot update the selected user role because you must have at least one user with the ‘System Administrator’ role");
                            }
                        }

                        //update roleid
                        user.RoleId = newRoleId == -1 ? null : (int?)newRoleId;

                        // Only RoleId is flagged, so other columns of the loaded row are left
                        // untouched.
                        context.Entry(user).Property(x => x.RoleId).IsModified = true;

                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                ManageException(ex);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Gets the local ip address of the device
        /// </summary>
        private string GetLocalIPAddress()
        {
            // Fallback value returned when the host lookup throws.
            string ipAddress = "127.0.0.1";
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                // Only IPv4 addresses of the local host are kept.
                var ips = host.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork);
                var ipsToString = String.Join(" || ", ips.Select(x => x.ToString()));
                ipAddress = $"IPV4 [{ipsToString}]";
            }
            catch
            {
            }

            return ipAddress;
        }

        /// <summary>
        /// Ends the user session
        /// </summary>
        private async Task EndSessionAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Session.Id is 0 for the constructor placeholder, and Session is null after an
                // earlier sign-out, so the update happens only for a session written by
                // CreateSessionAsync.
                var session = Session == null ? null : context.UserSessions.FirstOrDefault(x => x.Id == Session.Id);

                if (session != null)
                {
                    // Stamps the end time on the stored session row and flags only that column.
                    session.SessionEnd = DateTime.Now;
                    context.Entry(session).Property(x => x.SessionEnd).IsModified = true;
                    await context.SaveChangesAsync();
                }

                // Session is cleared even when no row was updated.
                Session = null;
            }
        }

        /// <summary>
        /// Creates a new user session
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="email">User email address</param>
        /// <param name="machineName">Machine name</param>
        /// <param name="ipAddress">Local Ip Address</param>
        private async Task CreateSessionAsync(int userId, string email, string machineName, string ipAddress)
        {
            // The session start time is taken from the local clock.
            var session = new UserSessionEntity()
            {
                UserId = userId,
                Email = email,
                MachineName = machineName,
                IPAddress = ipAddress,
                SessionStart = DateTime.Now
            };

            using (var context = new SolneTraContext())
            {
                context.UserSessions.Add(session);

                await context.SaveChangesAsync();
            }

            // Session is set only after the save, so it always refers to a written row.
            Session = session;

            // After the save, the session id and user id are copied onto the shared audit details.
            if (auditDetails != null)
            {
                auditDetails.SessionId = session.Id;
                auditDetails.UserId = userId;
            }
        }

        /// <summary>
        /// Creates a new base system user
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="email">User email</param>
        private async Task CreateSystemUserAsync(int userId, string email)
        {
            // Removes any earlier system-user row first, because the new row uses the user id as
            // its Id and would otherwise clash with an existing row for a repeat sign-in.
            await RemoveSystemUserAsync(userId);

            var sysUser = new SystemUserEntity()
            {
                Id = userId,
                Email = email,
                LoggedIn = DateTime.Now
            };

            using (var context = new SolneTraContext())
            {
                context.SystemUsers.Add(sysUser);
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes the specified system user
        /// </summary>
        /// <param name="userId">User id</param>
        private async Task RemoveSystemUserAsync(int userId)
        {
            using (var context = new SolneTraContext())
            {
                // Looks up by key, which is the user id; no row means nothing to save.
                var sysUser = await context.SystemUsers.FindAsync(userId);

                if (sysUser != null)
                {
                    context.SystemUsers.Remove(sysUser);
                    await context.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Throws DataValidationException when another non-deleted account already uses the email
        /// (ignoring case). The row of the user being updated is excluded from the check; for an
        /// added user, the signed-in user's row is excluded when someone is signed in.
        /// </summary>
        private async Task CheckIfEmailAddrerssIsInUseAsync(SolneTraContext context, string email, int? userId = null)
        {
            //check the email is not already in use
            bool alreadyInUse = false;
            userId = userId ?? LoggedInUser?.Id;
            
            if (userId == null)
            {
                alreadyInUse = await context.Users.AnyAsync(x => x.Email.ToLower() == email.ToLower() && x.AccountStatus != AccountStatus.Deleted).ConfigureAwait(false);
            }
            else
            {
                alreadyInUse = await context.Users.AnyAsync(x => x.Email.ToLower() == email.ToLower() && x.AccountStatus != AccountStatus.Deleted && x.Id != userId).ConfigureAwait(false);
            }
            
            if (alreadyInUse)
            {
                var dv = new DataValidation("Email", "The email address is already in use by different user");
                throw new DataValidationException(new List<DataValidation>() { dv });
            }
        }

        #endregion
    }
}
