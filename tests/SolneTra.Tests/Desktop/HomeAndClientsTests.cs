/*
 * Checks client jobs in the desktop view models: installing the Excel add-in into the per-user
 * registry, setting and asking for a client's password, emptying the recycle bin and editing a
 * client's contacts. ExcelKey is also used by the settings tests. It makes sure the Excel key
 * exists for the installer to write under, then puts the registry back on dispose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.Win32;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Desktop.UI.ViewModels.Users;
using SolneTra.Domain.Models;
using SolneTra.Tests.CommonUI;
using Xunit;

namespace SolneTra.Tests.Desktop
{
    /// <summary>
    /// Home and client jobs whose view models load under Mono. The client list, the tiles, the business and
    /// individual client dialogs, the client summary and the recent list hold WPF types (ListCollectionView,
    /// DrawingImage) and are followed through the code instead.
    /// </summary>
    [Collection("Database")]
    public class HomeAndClientsTests : DesktopTest
    {
        /// <summary>Excel's per-user key, made for a test in Mono's registry when this machine has none.</summary>
        internal sealed class ExcelKey : IDisposable
        {
            private const string Path = @"Software\Microsoft\Office\Excel";

            /// <summary>
            /// Field initialisers run before the constructor body, so this records whether the key
            /// existed before the constructor creates it.
            /// </summary>
            private readonly bool made = Registry.CurrentUser.OpenSubKey(Path) == null;

            /// <summary>
            /// CreateSubKey opens an existing key rather than replacing it, so an Excel key already
            /// on the machine is kept as it was.
            /// </summary>
            public ExcelKey() => Registry.CurrentUser.CreateSubKey(Path).Dispose();

            public RegistryKey AddIn => Registry.CurrentUser.OpenSubKey(Path + @"\Addins\SolneTra.ExcelVATBridge");

            /// <summary>
            /// Removes the whole Excel key when this object made it; otherwise it removes only the
            /// add-in's subkey, so existing Excel settings survive. The false argument stops a
            /// missing key from throwing.
            /// </summary>
            public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(made ? Path : Path + @"\Addins\SolneTra.ExcelVATBridge", false);
        }

        [Fact]
        public void ExcelAddinOffer_YesInstallsTheAddInEvenWithoutAnAddinsKey()
        {
            using (var excel = new ExcelKey())
            {
                var window = new UserAtWindow.Window();
                // The Excel key exists but has no Addins subkey, so Yes must create that subkey
                // itself. Hosting in a window gives the view model a parent to close.
                new ExcelAddinOptionViewModel(Messages) { Parent = Messages.Host(window) }.Yes();
                Assert.Empty(Messages.Errors);
                Assert.Equal("Excel add-in successfully installed", LastMessage.Text);
                Assert.Equal(3, excel.AddIn.GetValue("LoadBehavior"));
                Assert.EndsWith("SolneTra.ExcelVATBridge.vsto|vstolocal", (string)excel.AddIn.GetValue("Manifest"));
            }
        }

        [Fact]
        public async Task ProtectedClient_PasswordSetChangedAndAskedBeforeOpening()
        {
            await SignInOwnerAsync();
            var client = await Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789"));
            // With false no current password is asked for, so the first password is set directly.
            // With true the second Passwords value is checked against the stored password, and a
            // wrong one produces an error dialog.
            await new UpdatePasswordViewModel(Data, Messages, client.Id, false).Ok(new Passwords("Open#1"));
            var change = new UpdatePasswordViewModel(Data, Messages, client.Id, true);
            await change.Ok(new Passwords("Open#2", "Wrong#1"));
            Assert.Equal(DialogType.Error, LastMessage.Type);
            await change.Ok(new Passwords("Open#2", "Open#1"));
            Assert.NotNull(change.UpdatedPassword);

            var window = new UserAtWindow.Window();
            var ask = new ClientPasswordViewModel(client.Id, Data, Messages) { Parent = Messages.Host(window) };
            await ask.OK(new Passwords("Open#1"));
            Assert.Equal("The entered password is incorrect, please try again.", LastMessage.Text);
            // A wrong password leaves DialogResult unset, so the prompt stays open for another
            // try. The right one closes it with true.
            Assert.Null(window.DialogResult);
            await ask.OK(new Passwords("Open#2"));
            Assert.True(window.DialogResult);
        }

        /// <summary>The bin as the home screen's "Deleted clients" opens it; restoring also adds a tile to the home list, which holds WPF types.</summary>
        [Fact]
        public async Task RecycleBin_SoftDeletedClientListedThenDeletedForGoodOnYes()
        {
            await SignInOwnerAsync();
            var client = await Data.Clients.SaveClientDetailsAsync(Business("Acme Ltd", "123456789"));
            await Data.Clients.DeleteClientSoftAsync(client.Id);
            // Activation starts loading the deleted clients; awaiting the Task property gives the
            // loaded list.
            var bin = new ClientsRecycleBinViewModel(Data, null, Messages, new SolneTra.Common.UI.Logger());
            ScreenExtensions.TryActivate(bin);
            // Deleting first asks a question. Once it is answered yes, the client is gone from
            // both the bin's list and the store.
            await bin.DeleteAsync(Assert.Single(await bin.DeletedClients.Task));
            Assert.Equal(DialogType.Question, LastMessage.Type);
            Assert.Empty(bin.DeletedClients.Result);
            Assert.Empty(await Data.Clients.GetDeletedClientsAsync());
        }

        [Fact]
        public void EditContacts_SavedRowDeletedOrBlankedIsKeptFlaggedNewBlankRowsDroppedFirstLeftIsPrimary()
        {
            // Traced: the saved email row is deleted, a blank email row is added, the saved phone
            // number is blanked to a space, and a blank phone row is added. On OK, rows with an Id
            // stay in the lists flagged IsDeleted, whether deleted or blanked. New blank rows are
            // dropped, and the new address becomes primary even though the saved one was.
            bool? closed = null;
            var saved = new EmailContactEntity { Id = 4, EmailAddress = "old@acme.example", IsPrimary = true };
            var phone = new PhoneContactEntity { Id = 5, PhoneNumber = "01632 960000" };
            var edit = new EditContactsViewModel(new[] { saved, new EmailContactEntity { EmailAddress = "new@acme.example" } },
                new[] { phone }, Messages, update => closed = update);
            edit.DeleteEmailRow(saved);
            edit.AddEmailRow();
            phone.PhoneNumber = " ";
            edit.AddPhoneRow();
            edit.OK();

            // The close callback receives true, meaning the contacts were updated.
            Assert.True(closed);
            Assert.True(saved.IsDeleted);
            Assert.Equal(new[] { "old@acme.example", "new@acme.example" }, edit.EmailContacts.Select(x => x.EmailAddress));
            Assert.True(edit.EmailContacts[1].IsPrimary);
            Assert.Same(phone, Assert.Single(edit.PhoneContacts));
            Assert.True(phone.IsDeleted);
        }
    }
}
