/*
 * Runs the settings screen through the container view model taken from IoC, switching tabs by
 * index and checking what each tab saves, sends or refuses. Every tab is reached through TabAsync.
 * Leaving a tab is what stores its edits, so a later TabAsync call often does the saving. The
 * licence tests drive NewPaymentViewModel through its summary and order steps inside a hosted
 * window, then read the stored licences and the payments tab's history.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Permissions;
using SolneTra.Desktop.UI.ViewModels.Settings;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Tests.CommonUI;
using Xunit;

namespace SolneTra.Tests.Desktop
{
    /// <summary>
    /// The settings screen as the shell opens it, with its tabs composed by MEF. The licence tab builds a
    /// WPF CollectionViewSource and is left out here; its purchase dialog is run as the tab opens it.
    /// Tab 2 (users and roles) is not composed under Mono either; it is built by hand.
    /// </summary>
    [Collection("Database")]
    public class SettingsTests : DesktopTest
    {
        private const string ClerkEmail = "clerk@practice.example";

        /// <summary>
        /// The container activates its first tab asynchronously, so this polls for up to 100 × 20
        /// ms. Each call resolves the container again, and the tests rely on getting the same one
        /// back. A switch is skipped when the index is already selected, and a tab the role forbids
        /// leaves the previous tab active, which the returned item shows.
        /// </summary>
        private async Task<Screen> TabAsync(int tabId)
        {
            var settings = IoC.Get<SettingsContainerViewModel>();
            for (var i = 0; i < 100 && settings.ActiveItem == null; i++) await Task.Delay(20);
            if (settings.SelectedIndex != tabId) await settings.SetActiveItemAsync(tabId);
            return settings.ActiveItem;
        }

        /// <summary>
        /// The country decides VAT on a licence: United Kingdom adds it and France does not. Tests
        /// that buy nothing pass null.
        /// </summary>
        private Task SaveCompanyAsync(string country) => Data.Settings.SaveCompanyDetailsAsync(new CompanyDetailsModel
        {
            Title = "Dr", FirstName = "Olive", Surname = "Owner", Email = OwnerEmail, Country = country
        });

        [Fact]
        public async Task Settings_OpenOnGeneralWithTheLoadedDetailsAndSaveTheTabOnLeavingIt()
        {
            await SignInOwnerAsync();
            await SaveCompanyAsync("Ireland");
            await Data.Settings.SaveSettingAsync("AuthToken", "token");
            var general = Assert.IsType<GeneralSettingsViewModel>(await TabAsync(0));
            Assert.Equal(("Dr", "Ireland"), (general.SelectedTitle, general.SelectedCountry));
            general.EnforceStrongPasswordPolicy = true;
            general.SystemEmailAddress = "vat@practice.example";
            // Edits stay on the view model until the tab is left; switching to tab 4 below is what
            // writes them to the settings.
            Assert.False(Data.Settings.EnforceStrongPasswordPolicy);

            Assert.IsType<PaymentsViewModel>(await TabAsync(4));
            Assert.True(Data.Settings.EnforceStrongPasswordPolicy);
            Assert.Equal("vat@practice.example", Data.Settings.SystemEmailAddress);
            await general.ResetHMRCAuthorisationAsync();
            // Resetting stores an empty string as the token, not null.
            Assert.Equal(string.Empty, Data.Settings.AuthToken);
        }

        [Fact]
        public async Task GeneralTab_UpdatedAccountReachesDynamoDbWithoutItsEmptyFields()
        {
            await SignInOwnerAsync();
            await SaveCompanyAsync("Ireland");
            var general = Assert.IsType<GeneralSettingsViewModel>(await TabAsync(0));
            // Only Town changes here. Fields left empty, such as County, must be left out of the
            // stored item rather than written as empty values.
            general.CompanyDetails.Town = "Leeds";
            await general.UpdateAccountAsync();

            Assert.Empty(Messages.Errors);
            // The account lands in the Clients table keyed by the company details' Id, with each
            // attribute held as a typed value whose string sits under S.
            var account = Server.DynamoDb.GetItem("Clients", general.CompanyDetails.Id.ToString());
            Assert.Equal(("Leeds", "Owner"), ((string)account["Town"]["S"], (string)account["Surname"]["S"]));
            Assert.Null(account["County"]);
        }

        [Fact]
        public async Task Settings_TabListRefusesATabTheRoleDoesNotAllow()
        {
            // The clerk's role grants only the general settings permission. Asking for tab 4 is
            // therefore refused, and the same general tab instance stays active.
            await Data.Users.SaveRoleDetailsAsync(0, "Clerk", "General settings only", new[] { SolneTraPermission.CanAccessGeneralSettings });
            await AddActiveUserAsync(ClerkEmail, "Carl Clerk", (await Data.Users.GetAllRolesAsync()).Single(r => r.Name == "Clerk").Id);
            await Data.Users.SignInAsync(ClerkEmail, Secure("Secret#1"), Environment.MachineName);
            await SaveCompanyAsync(null);
            var general = Assert.IsType<GeneralSettingsViewModel>(await TabAsync(0));
            Assert.Same(general, await TabAsync(4));
        }

        [Fact]
        public async Task DataTab_AddinInstalledAndRemovedAfterTheTabWasLeft()
        {
            await SignInOwnerAsync();
            await SaveCompanyAsync(null);
            using (var excel = new HomeAndClientsTests.ExcelKey())
            {
                var data = Assert.IsType<DataViewModel>(await TabAsync(1));
                // The data tab is left before installing, so install and uninstall must still work
                // on a tab that is no longer active.
                await TabAsync(0);
                data.InstallAddin();
                Assert.NotNull(excel.AddIn);
                data.UninstallAddin();
                Assert.Null(excel.AddIn);
                Assert.Empty(Messages.Errors);
            }
        }

        [Fact]
        public async Task UsersTab_RoleAddedAndDeletedUserAddedAndMailedUserLockedAndUnlocked()
        {
            await SignInOwnerAsync();
            var other = await AddActiveUserAsync("other@practice.example", "Otto Other", null);
            // MEF cannot read this tab under Mono (ChangeUserRole takes a WPF RoutedEventArgs), so it is built as MEF would.
            var users = new UserSettingsViewModel(Data, IoC.Get<IPermissionService>(), Messages, IoC.Get<PermissionContainerViewModel>(), IoC.Get<IMailManager>());
            // The role dialog is answered by naming the role and saving. It is waited for, so
            // AddRole returns with the role already stored.
            Messages.User = dialog => Task.Run(() => { ((PermissionContainerViewModel)dialog).RoleName = "Clerks"; return ((PermissionContainerViewModel)dialog).SaveAsync(); }).Wait();
            users.AddRole();
            users.SelectedRole = (await users.Roles.Task).Single(r => r.Name == "Clerks");
            // The freshly added role must be deletable, and deleting it removes it from the stored
            // roles.
            Assert.True(users.CanDeleteRoleAsync);
            await users.DeleteRoleAsync();
            Assert.DoesNotContain(await Data.Users.GetAllRolesAsync(), r => r.Name == "Clerks");

            Messages.User = dialog => Task.Run(() =>
            {
                var create = (CreateNewUserViewModel)dialog;
                create.ProfileName = "Carl Clerk";
                create.Email = ClerkEmail;
                return create.SaveAsync();
            }).Wait();
            users.AddUser();
            Assert.Equal("User account successfully created.", LastMessage.Text);
            // A new user starts Pending and is mailed a code, which must not be empty.
            Assert.Equal(AccountStatus.Pending, await StatusOfAsync(ClerkEmail));
            // Its own key for the terms acceptance at DynamoDB.
            Assert.NotEqual(Guid.Empty, (await Data.Users.GetUserByEmailAsync(ClerkEmail)).GlobalId);
            Assert.NotEmpty(await MailedCodeAsync(ClerkEmail));

            users.SelectedUser = (await users.Users.Task).Single(u => u.Id == other.Id);
            // Locking and unlocking change only the account status, from Active to Locked and
            // back.
            await users.LockAccountAsync();
            Assert.Equal(AccountStatus.Locked, await StatusOfAsync(other.Email));
            await users.UnLockAccountAsync();
            Assert.Equal(AccountStatus.Active, await StatusOfAsync(other.Email));
        }

        /// <summary>
        /// Hosting the purchase view model in a window lets the tests read DialogResult, which the
        /// order outcome sets.
        /// </summary>
        private NewPaymentViewModel Purchase(LicenceEntity current, UserAtWindow.Window window) =>
            new NewPaymentViewModel(Data, IoC.Get<ILicenceService>(), current, Messages) { Parent = Messages.Host(window) };

        [Fact]
        public async Task LicencePurchase_PaidOrderAddsAnInactiveLicenceAndItsInvoiceToThePaymentHistory()
        {
            await SignInOwnerAsync();
            // The user's colour theme is carried into the order address as usrcolour.
            Data.Users.LoggedInUser.ColourTheme = "Teal";
            await SaveCompanyAsync("United Kingdom");
            var window = new UserAtWindow.Window();
            var pay = Purchase(null, window);
            var summary = Assert.IsType<NewPaymentSummaryViewModel>(pay.ActiveItem);
            // Worked through: licence index 1 with one added user gives 87.50 net, 17.50 VAT (20
            // per cent for a United Kingdom company) and 105.00 due. A new licence runs for a year
            // from tomorrow.
            summary.SelectedLicenceIndex = 1;
            summary.AddUser();
            Assert.Equal((87.50m, 17.50m, 105.00m), (summary.Net, summary.VAT, summary.TotalDue));
            Assert.Equal(DateTime.Today.AddDays(1).AddYears(1), summary.Expires);

            pay.Next();
            var order = Assert.IsType<PayPalViewModel>(pay.ActiveItem);
            // The address carries the total, the name and escaped email from the company details,
            // and the licence type. It then carries the customer id, which varies and is left
            // unchecked between the two asserts.
            Assert.StartsWith("https://orders.example/mtdorders/mtdorder?amount=105.00&firstname=Olive&lastname=Owner&email=owner%40practice.example&licencetype=1&custid=", order.WebAddress);
            Assert.EndsWith("&users=1&usrcolour=009688&dovat=True&sandbox=False", order.WebAddress);
            // Nothing is stored before the order page reports payment.
            Assert.Empty(await Licences.GetNonActiveLicencesAsync());

            // The order page's answer that the order is paid, as PayPalView passes it on.
            await order.OrderCompleteAsync("LIC-0001", 7);
            Assert.True(window.DialogResult);
            var licence = Assert.Single(await Licences.GetNonActiveLicencesAsync());
            // The paid licence is stored inactive with 10 submissions and 2 users after the single
            // AddUser call, under the key the order page returned.
            Assert.Equal((LicenceType.VAT, 10, 2, "LIC-0001"), (licence.LicenceType, licence.NumberOfSubmissions, licence.NumberOfUsers, licence.VisibleId));
            var payments = Assert.IsType<PaymentsViewModel>(await TabAsync(4));
            var invoice = Assert.Single(await payments.PaymentHistory.Task);
            // Invoice number 7 and the summary's gross and VAT amounts reach the payment history.
            Assert.Equal(("LIC-0001", 7, 105.00m, 17.50m), (invoice.LicenceKey, invoice.InvoiceNumber, invoice.GrossAmount, invoice.VATAmount));
        }

        [Fact]
        public async Task LicenceRenewal_AbroadHasNoVatAndAnUnexpiredLicenceIsExtendedByAYear()
        {
            await SignInOwnerAsync();
            await SaveCompanyAsync("France");
            // A current licence with -1 submissions, 3 users and 40 days left makes the summary
            // preselect index 2 with 2 additional users.
            var current = new LicenceEntity { Expires = DateTime.Today.AddDays(40), NumberOfSubmissions = -1, NumberOfUsers = 3, VisibleId = "LIC-OLD" };
            var summary = (NewPaymentSummaryViewModel)Purchase(current, new UserAtWindow.Window()).ActiveItem;
            Assert.Equal((2, 2), (summary.SelectedLicenceIndex, summary.AdditionalUsers));
            // A France company pays no VAT, so the 210.00 net is also the total. The licence has
            // not expired, so the new expiry is a year after the current one.
            Assert.Equal((210.00m, 0m, 210.00m), (summary.Net, summary.VAT, summary.TotalDue));
            Assert.Equal(current.Expires.AddYears(1), summary.Expires);
        }

        [Fact]
        public async Task LicencePurchase_AnswerWithoutIdsOrAnOrderErrorAddsNothing()
        {
            await SignInOwnerAsync();
            await SaveCompanyAsync(null);
            var window = new UserAtWindow.Window();
            var pay = Purchase(null, window);
            // An answer with no licence key and invoice -1 is refused with a message, and the
            // window stays open.
            await pay.OrderCompleteAsync(null, -1);
            Assert.Equal("Failed to extract licence details from response.", LastMessage.Text);
            Assert.Null(window.DialogResult);
            // An order error is shown as an error with its own text and closes the window with
            // false. No licence is stored in either case.
            pay.OrderError("Payment declined");
            Assert.Equal((DialogType.Error, "Payment declined"), LastMessage);
            Assert.False(window.DialogResult);
            Assert.Empty(await Licences.GetNonActiveLicencesAsync());
        }
    }
}
