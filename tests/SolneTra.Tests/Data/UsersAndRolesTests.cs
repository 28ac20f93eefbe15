/*
 * Tests of users and roles, each on a new database file composed by the base class. One test adds
 * a role with permissions, gives it to a second user, locks and unlocks that user, then restarts
 * the program and checks that the user's sign-in carries the role's permissions. Another lets the
 * administrator save another user's own record but refuses one carrying the owner's email. A third
 * keeps the only role-less owner and a role still in use, and removes them once nothing depends on
 * them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Models;
using Xunit;

namespace SolneTra.Tests.Data
{
    /// <summary>
    /// Joins the non-parallel collection, so no other test deletes the shared database file while
    /// this one runs.
    /// </summary>
    [Collection("Database")]
    public class UsersAndRolesTests : DatabaseTest
    {
        /// <summary>
        /// Saves a role under id 0, then finds its id by name in the full list; Single throws if no
        /// role or two roles are named Clerk.
        /// </summary>
        private async Task<int> AddClerkRoleAsync()
        {
            await Data.Users.SaveRoleDetailsAsync(0, "Clerk", "Keys in VAT returns", new[] { SolneTraPermission.CanViewClients, SolneTraPermission.CanViewVatModule });
            return (await Data.Users.GetAllRolesAsync()).Single(x => x.Name == "Clerk").Id;
        }

        [Fact]
        public async Task UsersAndRoles_AddLockChangeRoleAndPermissionsEnforced()
        {
            await SignInOwnerAsync();
            var roleId = await AddClerkRoleAsync();
            // The clerk starts without a role so that ChangeUserRoleAsync is what gives it one.
            var clerk = await AddActiveUserAsync("clerk@practice.example", "Carl Clerk", null);
            await Data.Users.ChangeUserRoleAsync(clerk.Id, roleId);
            await Data.Users.SetUserAccountStatusAsync(clerk.Id, AccountStatus.Locked);
            Assert.Equal(AccountStatus.Locked, (await Data.Users.GetAllUsersAsync()).Single(x => x.Id == clerk.Id).AccountStatus);
            // Set back to Active so that the sign-in after the restart finds the account active.
            await Data.Users.SetUserAccountStatusAsync(clerk.Id, AccountStatus.Active);
            // Read by role id without signing in: CanViewVatModule was saved with the role, and
            // CanCreateClient was not.
            var saved = await Permissions.GetPermissionServiceForRoleAsync(roleId);
            Assert.True(saved.HasPermission(SolneTraPermission.CanViewVatModule));
            Assert.False(saved.HasPermission(SolneTraPermission.CanCreateClient));
            await Data.Users.SignOutAsync();
            // A data location change signs out, and the program's exit then signs out again.
            await Data.Users.SignOutAsync();

            // A new composition on the same file, so Permissions below comes from the new
            // container and reflects whoever signs in next.
            StartProgram();
            var signedIn = await Data.Users.SignInAsync("clerk@practice.example", Secure("Secret#1"), Environment.MachineName);
            Assert.Equal(roleId, signedIn.RoleId);
            Assert.Equal("Clerk", Permissions.RoleName);
            Assert.True(Permissions.HasPermission(SolneTraPermission.CanViewClients));
            Assert.False(Permissions.HasPermission(SolneTraPermission.CanCreateClient));
            Assert.Empty(await Data.Clients.GetAllClientsAsync());
            // The role lacks CanCreateClient, so saving a client is refused even though clients
            // can be viewed.
            await Assert.ThrowsAsync<InvalidPermissionException>(() => Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789")));
        }

        [Fact]
        public async Task UpdateUser_AdministratorSavesAnotherUserWithTheirOwnEmail()
        {
            await SignInOwnerAsync();
            var clerk = await AddActiveUserAsync("clerk@practice.example", "Carl Clerk", null);
            // Taken from the stored list so it keeps the clerk's own email; saving it must not
            // count as a clash with itself.
            var edited = (await Data.Users.GetAllUsersAsync()).Single(x => x.Id == clerk.Id);
            edited.DisplayName = "Carl Clark";

            await Data.Users.UpdateUserAsync(edited);

            Assert.Equal("Carl Clark", (await Data.Users.GetAllUsersAsync()).Single(x => x.Id == clerk.Id).DisplayName);
            // The clerk's id with the owner's email is a duplicate address and fails validation.
            await Assert.ThrowsAsync<DataValidationException>(() => Data.Users.UpdateUserAsync(new UserEntity { Id = clerk.Id, DisplayName = "Carl Clerk", Email = OwnerEmail }));
        }

        [Fact]
        public async Task LastSystemAdministratorAndRoleInUse_AreKept()
        {
            var owner = await SignInOwnerAsync();
            var roleId = await AddClerkRoleAsync();
            var clerk = await AddActiveUserAsync("clerk@practice.example", "Carl Clerk", roleId);

            // The owner has no role, which makes it the System Administrator; moving it to Clerk
            // would leave none.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Data.Users.ChangeUserRoleAsync(owner.Id, roleId));
            await Assert.ThrowsAsync<DataValidationException>(() => Data.Users.DeleteUserAsync(owner.Id));
            // The clerk still holds this role, so it cannot be deleted yet.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Data.Users.DeleteRoleAsync(roleId));

            await Data.Users.DeleteUserAsync(clerk.Id);
            await Data.Users.DeleteRoleAsync(roleId);
            // The System Administrator role is still listed, although no user stores a role id for
            // it.
            Assert.Equal(new[] { "System Administrator" }, (await Data.Users.GetAllRolesAsync()).Select(x => x.Name));
            Assert.Equal(new[] { owner.Id }, (await Data.Users.GetAllUsersAsync()).Select(x => x.Id));
        }
    }
}
