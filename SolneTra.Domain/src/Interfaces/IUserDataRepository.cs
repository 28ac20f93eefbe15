using SolneTra.Domain.Models;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces
{
    public interface IUserDataRepository
    {
        /// <summary>
        /// Returns the loggedin user
        /// </summary>
        UserEntity LoggedInUser { get; }
        /// <summary>
        /// Returns the current user session
        /// </summary>
        UserSessionEntity Session { get; }
        /// <summary>
        /// Signs in a user using the username and password, returns null if username and password do not match any records
        /// </summary>
        /// <param name="email">Email address</param>
        /// <param name="password">The password</param>
        /// <param name="machineName">Machine name</param>
        /// <param name="rememberProfile">Store the profile for the future</param>
        /// <returns>UserEntity</returns>
        Task<UserEntity> SignInAsync(string email, SecureString password, string machineName, bool? rememberProfile = null);
        /// <summary>
        /// Signs a user in anonymously (i.e.the excel add-in)
        /// </summary>
        /// <returns>UserEntity</returns>
        Task SignInAnonymouslyAsync();
        /// <summary>
        /// Sign out the current user
        /// </summary>
        Task SignOutAsync();

        /// <summary>
        /// Can a user sign in automatically (auto login)
        /// </summary>
        Task<bool> HasActiveUserAsync();

        /// <summary>
        /// Add a new user account to the system, returns null if email is already taken
        /// </summary>
        /// <param name="user">User information</param>
        /// <returns>new user</returns>
        Task<UserEntity> AddNewUserAsync(UserEntity user);
        /// <summary>
        /// Update a user account
        /// </summary>
        /// <param name="user">User information</param>
        /// <returns></returns>
        Task<UserEntity> UpdateUserAsync(UserEntity user);
        /// <summary>
        /// Get a list of all user accounts
        /// </summary>
        /// <returns>Returns a list of all users, or an empty list.</returns>
        Task<IEnumerable<UserEntity>> GetAllUsersAsync();

        /// <summary>
        /// Returns the last time the user logged in
        /// </summary>
        /// <param name="userId">USer ID</param>
        /// <returns>Null or derived date time</returns>
        Task<DateTime?> GetLastLoggedInTimeAsync(int userId);
        /// <summary>
        /// Updates a user password
        /// </summary>
        /// <param name="password">The password</param>
        /// <param name="userId">The user Id, if not supplied it uses the current logged in user</param>
        Task UpdateUserPasswordAsync(SecureString password, int? userId=null);
        /// <summary>
        /// Updates the account status to active for the specified user id
        /// </summary>
        /// <param name="userId">User ID</param>
        /// <returns>None</returns>
        Task UpdateAccountStatusToActiveAsync(int userId);

        /// <summary>
        /// Stores the key used to verify a new account before it becomes Active.
        /// </summary>
        Task UpdateVerificationKeyAsync(int userId, string verificationKey);

        /// <summary>
        /// This returns the last user to have logged in on this machine (or null if noone has logged in)
        /// </summary>
        /// <param name="machineName">The machine name</param>
        /// <returns>User</returns>
        Task<UserEntity> GetLastUserOnThisMachineAsync(string machineName);

        Task<UserEntity> GetUserByEmailAsync(string email);

        Task<string> GetUserDisplayNameAsync(int userId);

        /// <summary>
        /// Deletes any reference to the last known user. i.e. they won't automatically be logged in next time they load the program).
        /// </summary>
        /// <param name="machineName">The machine name</param>
        Task DeletetLastUserOnThisMachineAsync(string machineName);
        /// <summary>
        /// Returns a list of the most recently used clients. This list is based on the user ID, not the machine ID.
        /// i.e. if two people use the same machine, see different lists
        /// </summary>
        /// <returns>List of user recent clients</returns>
        Task<IEnumerable<UserRecentItem>> GetUserRecentListAsync();

        /// <summary>
        /// The list is kept per user, not per machine.
        /// </summary>
        Task SaveUserRecentAsync(UserRecentEntity userRecent);

        Task<IEnumerable<RoleEntity>> GetAllRolesAsync();

        Task DeleteRoleAsync(int roleId);

        Task DeleteUserAsync(int userId);

        Task SetUserAccountStatusAsync(int userId, AccountStatus status);

        /// <summary>
        /// Replaces the role's name, description and permission set in one call.
        /// </summary>
        Task SaveRoleDetailsAsync(int roleId, string roleName, string roleDescription,
            IEnumerable<SolneTraPermission> permissions);

        Task<KnownDevciceEntity> GetDeviceDetailsAsync(string deviceName);

        Task UpdateDeviceDetailsAsync(KnownDevciceEntity knownDevcice);

        /// <summary>
        /// Not async, unlike the other device calls.
        /// </summary>
        void UpdateDeviceId(string deviceName, string deviceId);

        Task DeleteDeviceDetailsAsync(string deviceName);

        /// <summary>
        /// Check this before AddNewUserAsync, which returns null when the email is taken.
        /// </summary>
        Task<bool> IsEmailAlreadyUsed(string email);

        Task ChangeUserRoleAsync(int userId, int newRoleId);
    }
}
