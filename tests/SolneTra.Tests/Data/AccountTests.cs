/*
 * Exercises account setup against the test database: first start, owner sign-in, company details
 * and permissions, then a simulated restart that reads them back. Further tests cover failed
 * sign-in, duplicate email, device registration, and cancelling verification. Data, Events,
 * Permissions, OwnerEmail and the sign-in and user helpers come from DatabaseTest.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;
using SolneTra.Domain.Models;
using Xunit;

namespace SolneTra.Tests.Data
{
    [Collection("Database")]
    public class AccountTests : DatabaseTest
    {
        /// <summary>
        /// PermissionsLoaded keeps only the last permissions event it receives.
        /// </summary>
        private class PermissionsLoaded : IHandle<UserPermissionsLoadedEvent>
        {
            public UserPermissionsLoadedEvent Event;

            public void Handle(UserPermissionsLoadedEvent message) => Event = message;
        }

        [Fact]
        public async Task FirstAccount_CompanyDetailsUserSignInAndPermissions()
        {
            // On a fresh database, after building and initialising, there are no company details
            // and no active user. The database id is already a parseable Guid.
            Data.BuildEF();
            await Data.Settings.InitialiseAsync();
            Assert.False(Data.Settings.HasCompanyDetails);
            Assert.False(await Data.Users.HasActiveUserAsync());
            Assert.True(Guid.TryParse(await Data.GetDatabaseIdAsync(), out _));

            var details = new CompanyDetailsModel { FirstName = "Olive", Surname = "Owner", CompanyName = "Owner & Co", Email = OwnerEmail, Postcode = "AB1 2CD" };
            var loaded = new PermissionsLoaded();
            // The handler is subscribed before signing in and saving, so the permissions event
            // those steps raise is caught.
            Events.Subscribe(loaded);
            var user = await SignInOwnerAsync();
            await Data.Settings.SaveCompanyDetailsAsync(details);

            Assert.Equal("Olive Owner", user.DisplayName);
            // The first account's user gets role 0, named System Administrator, with hard-delete
            // and VAT module access.
            Assert.Equal(0, loaded.Event.RoleId);
            Assert.Equal("System Administrator", loaded.Event.RoleName);
            Assert.True(Permissions.HasPermission(SolneTraPermission.CanHardDeleteClient));
            Assert.True(Permissions.CanViewModule(LicenceType.VAT));

            // Simulates a restart, then rebuilds and re-initialises. The saved details, with their
            // Id, and the owner as this machine's last user must persist.
            StartProgram();
            Data.BuildEF();
            await Data.Settings.InitialiseAsync();
            Assert.True(Data.Settings.HasCompanyDetails);
            var company = await Data.Settings.GetCompanyDetailsAsync();
            Assert.Equal(details.Id, company.Id);
            Assert.Equal("Owner & Co", company.CompanyName);
            Assert.Equal(user.Id, (await Data.Users.GetLastUserOnThisMachineAsync(Environment.MachineName)).Id);
        }

        [Fact]
        public async Task SignIn_WrongPasswordOrUnknownEmailGivesNoUser()
        {
            await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);

            // A wrong password and an unknown email both give null, and no user is left signed in.
            Assert.Null(await Data.Users.SignInAsync(OwnerEmail, Secure("Wrong#1"), Environment.MachineName));
            Assert.Null(await Data.Users.SignInAsync("nobody@practice.example", Secure("Secret#1"), Environment.MachineName));
            Assert.Null(Data.Users.LoggedInUser);
        }

        [Fact]
        public async Task AddNewUser_EmailInUseIsRefused()
        {
            await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);

            // The email check ignores case: an upper-cased copy is refused with a single Email
            // validation, and only the first user is stored.
            var ex = await Assert.ThrowsAsync<DataValidationException>(() => Data.Users.AddNewUserAsync(new UserEntity { DisplayName = "Copy", Email = OwnerEmail.ToUpper() }));
            Assert.Equal("Email", ex.Validations.Single().PropertyName);
            Assert.Single(await Data.Users.GetAllUsersAsync());
        }

        [Fact]
        public async Task UnknownDevice_IsRegisteredAndItsIdSaved()
        {
            // An unknown device name still gives details, with no registration date, rather than
            // null.
            var device = await Data.Users.GetDeviceDetailsAsync("PC-7");
            Assert.Null(device.DateRegistered);

            Data.Users.UpdateDeviceId("PC-7", "device-42");

            // The lookup in lower case finds the id saved under "PC-7", so device names match
            // regardless of case.
            Assert.Equal("device-42", (await Data.Users.GetDeviceDetailsAsync("pc-7")).DeviceId);
        }

        [Fact]
        public async Task CancelVerification_RemovesCompanyDetailsAndUsers()
        {
            await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);
            await Data.Settings.SaveCompanyDetailsAsync(new CompanyDetailsModel { CompanyName = "Owner & Co" });

            // Removing the company details also removes every user. Re-initialising confirms that
            // nothing comes back.
            await Data.Settings.RemoveCompanyDetailsAsync();
            await Data.Settings.InitialiseAsync();

            Assert.False(Data.Settings.HasCompanyDetails);
            Assert.Empty(await Data.Users.GetAllUsersAsync());
        }
    }
}
