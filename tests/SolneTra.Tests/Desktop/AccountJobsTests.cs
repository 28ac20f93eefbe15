using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.Users;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces.Services;
using Xunit;

namespace SolneTra.Tests.Desktop
{
    /// <summary>
    /// The account and sign-in jobs of the desktop program. Each runs the view models up to the first step
    /// that needs WPF, which Mono lacks: the colour theme (ColourThemeHelper), the tutorial and the home
    /// screen. What those steps would start from (the account active, the user signed in) is checked instead.
    /// </summary>
    [Collection("Database")]
    public class AccountJobsTests : DesktopTest
    {
        private const string ClerkEmail = "clerk@practice.example";

        [Fact]
        public async Task FirstStart_AccountCreatedCodeMailedAndVerified()
        {
            // IoC resolves through DesktopTest's container, so the view model gets the test's
            // messaging, mailer and event aggregator.
            var create = IoC.Get<CreateAccountViewModel>();
            create.CompanyDetails.FirstName = "Olive";
            create.CompanyDetails.Surname = "Owner";
            create.CompanyDetails.Email = OwnerEmail;
            await create.CreateAccountAsync();
            // Messages.Errors collects any exception the view model would have displayed; none is
            // expected here.
            Assert.Empty(Messages.Errors);

            // Creating the account navigates to verification; Showing is the view of the last
            // ChangeViewEvent the shell caught.
            var verify = Assert.IsType<VerifyAccountViewModel>(Showing);
            Assert.Equal(OwnerEmail, (await Data.Settings.GetCompanyDetailsAsync()).Email);
            verify.AgreeTerms = true;
            // A made-up code must raise an error dialog and leave the account pending.
            verify.VerificationCode = "NOTIT1";
            await verify.Next(new Passwords("Secret#1"));
            Assert.Equal(DialogType.Error, LastMessage.Type);
            Assert.Equal(AccountStatus.Pending, await StatusOfAsync(OwnerEmail));

            verify.VerificationCode = await MailedCodeAsync(OwnerEmail);
            await verify.Next(new Passwords("Secret#1"));
            Assert.Equal(AccountStatus.Active, await StatusOfAsync(OwnerEmail));
            Assert.NotNull(await Data.Users.SignInAsync(OwnerEmail, Secure("Secret#1"), Environment.MachineName));
        }

        [Fact]
        public async Task SignIn_LockedAccountStoppedWrongPasswordRefused()
        {
            var owner = await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);
            var clerk = await AddActiveUserAsync(ClerkEmail, "Carl Clerk", null);
            // The account is locked directly in the repository, so entering only the email sends
            // the login screen to the locked-account view.
            await Data.Users.SetUserAccountStatusAsync(clerk.Id, AccountStatus.Locked);
            var login = IoC.Get<LoginViewModel>();
            login.Email = ClerkEmail;
            await login.Next();
            Assert.IsType<AccountLockedViewModel>(Showing);

            // The returning user's profile, as the shell opens it for the last user on this machine.
            var profile = IoC.Get<LoginProfileViewModel>();
            profile.User = owner;
            // A wrong password gives a message starting "Failed to sign in" and signs nobody in;
            // the right one then makes the owner the logged-in user.
            await profile.Login(new Passwords("Wrong#1"));
            Assert.StartsWith("Failed to sign in", LastMessage.Text);
            Assert.Null(Data.Users.LoggedInUser);
            await profile.Login(new Passwords("Secret#1"));
            Assert.Equal(owner.Id, Data.Users.LoggedInUser.Id);
        }

        [Fact]
        public async Task UnknownDevice_CodeMailedAndVerified()
        {
            await SignInOwnerAsync();
            // After sign-in this machine has a device record, whose DateRegistered the test
            // expects to stay null until a security code is accepted.
            var device = await Data.Users.GetDeviceDetailsAsync(Environment.MachineName);
            device.EmailSentTo = OwnerEmail;
            // Built by hand, since its constructor takes the device along with the services.
            var verify = new VerifyDeviceViewModel(device, IoC.Get<IScreenNavigationService>(), IoC.Get<IMessagingService>(), Data, IoC.Get<IMailManager>());
            // Mails a code to EmailSentTo, which is set just above.
            await verify.ResendEmail();
            verify.SecurityCode = "NOTIT";
            await verify.Next();
            Assert.Equal(DialogType.Error, LastMessage.Type);
            Assert.Null((await Data.Users.GetDeviceDetailsAsync(Environment.MachineName)).DateRegistered);

            verify.SecurityCode = await MailedCodeAsync(OwnerEmail);
            await verify.Next();
            Assert.NotNull((await Data.Users.GetDeviceDetailsAsync(Environment.MachineName)).DateRegistered);
            // Once the device is registered, the last type asked of IoC is the home view model.
            Assert.Equal(nameof(SolneTraHomeViewModel), Asked.Last());
        }

        [Fact]
        public async Task ForgottenPassword_KeyMailedNewPasswordSet()
        {
            var profile = IoC.Get<LoginProfileViewModel>();
            profile.User = await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);
            await profile.ForgotAccountPasswordAsync();
            var reset = Assert.IsType<ResetUserPasswordViewModel>(Showing);
            // The reset screen is activated by hand, as a shown screen would be, before its key is
            // read from the mail.
            ScreenExtensions.TryActivate(reset);
            var key = await MailedCodeAsync(OwnerEmail);
            reset.VerificationCode = "NOTTHEKEY";
            await reset.NextAsync(new Passwords("Newer#22"));
            Assert.Equal(DialogType.Error, LastMessage.Type);

            reset.VerificationCode = key;
            await reset.NextAsync(new Passwords("Newer#22"));
            Assert.NotNull(await Data.Users.SignInAsync(OwnerEmail, Secure("Newer#22"), Environment.MachineName));
        }

        [Fact]
        public async Task ForgottenPassword_RefusedMailIsShownAsAnError()
        {
            Server.SendGrid.ApiKey = "SG.revoked";
            var profile = IoC.Get<LoginProfileViewModel>();
            profile.User = await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);
            await profile.ForgotAccountPasswordAsync();
            ScreenExtensions.TryActivate(Assert.IsType<ResetUserPasswordViewModel>(Showing));
            // The refusal surfaces later from a step that is not awaited. The test polls up to 100
            // times at 50 ms, about five seconds, until an error is recorded.
            for (var i = 0; i < 100 && !Messages.Errors.Any(); i++) await Task.Delay(50);
            Assert.IsType<InvalidOperationException>(Assert.Single(Messages.Errors));
        }

        [Fact]
        public async Task SecondUser_VerifiesThenSignsIn()
        {
            await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);
            // The new user is saved with the first role the repository lists, and entering its
            // email at login is expected to lead to verification.
            var create = new CreateNewUserViewModel(Data, IoC.Get<IMessagingService>(), IoC.Get<IMailManager>())
            {
                ProfileName = "Carl Clerk", Email = ClerkEmail, SelectedRole = (await Data.Users.GetAllRolesAsync()).First()
            };
            await create.Save();
            var login = IoC.Get<LoginViewModel>();
            login.Email = ClerkEmail;
            await login.Next();

            var verify = Assert.IsType<VerifyAccountViewModel>(Showing);
            verify.AgreeTerms = true;
            verify.VerificationCode = await MailedCodeAsync(ClerkEmail);
            await verify.Next(new Passwords("Clerk#11"));
            var profile = IoC.Get<LoginProfileViewModel>();
            profile.User = await Data.Users.GetUserByEmailAsync(ClerkEmail);
            await profile.Login(new Passwords("Clerk#11"));
            Assert.Equal("Carl Clerk", Data.Users.LoggedInUser.DisplayName);
        }

        [Fact]
        public async Task ChangePassword_OldPasswordCheckedNewOneSignsIn()
        {
            await SignInOwnerAsync();
            var change = new UpdatePasswordViewModel(Data, IoC.Get<IMessagingService>());
            // Passwords takes the new password first and the old one second; a wrong old password
            // gives an error dialog.
            await change.Ok(new Passwords("Newer#22", "Wrong#1"));
            Assert.Equal(DialogType.Error, LastMessage.Type);

            await change.Ok(new Passwords("Newer#22", "Secret#1"));
            // With the right old password the message reads "Password updated", and the new
            // password then signs in.
            Assert.Equal("Password updated", LastMessage.Text);
            Assert.NotNull(await Data.Users.SignInAsync(OwnerEmail, Secure("Newer#22"), Environment.MachineName));
        }
    }
}
