using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.BaseClasses;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Services;
using SolneTra.Data;
using SolneTra.Desktop.UI.Interfaces;
using SolneTra.Desktop.UI.Services;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.BulkImport;
using SolneTra.Desktop.UI.ViewModels.Migration;
using SolneTra.Desktop.UI.ViewModels.Permissions;
using SolneTra.Desktop.UI.ViewModels.Settings;
using SolneTra.Desktop.UI.ViewModels.Users;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Mailer;
using SolneTra.Services;
using SolneTra.StandIn;
using SolneTra.Tests.CommonUI;
using SolneTra.Tests.Data;
using Xunit;

namespace SolneTra.Tests.Desktop
{
    /// <summary>What a password view hands its view model: the typed passwords.</summary>
    internal class Passwords : IPasswordManager
    {
        public Passwords(string newPassword, string oldPassword = null)
        {
            NewPassword = ConfirmNewPassword = Secure(newPassword);
            OldPassword = Secure(oldPassword);
        }

        public SecureString OldPassword { get; }
        public SecureString NewPassword { get; }
        public SecureString ConfirmNewPassword { get; }

        private static SecureString Secure(string text) => text == null ? null : SolneTra.Tests.Domain.SolneTraFunctionsTests.Secure(text);
    }

    /// <summary>
    /// Stands in for SolneTra.Common.UI's MessagingService, whose DisplayException holds WPF types Mono cannot load: records
    /// each message and exception; questions are answered Yes.
    /// </summary>
    internal class Messages : IMessagingService
    {
        public readonly List<(DialogType Type, string Text)> Shown = new List<(DialogType, string)>();
        public readonly List<Exception> Errors = new List<Exception>();

        public DialogResponse ShowMessage(string message, DialogType dialogueType, string header = null, bool displayLicence = false)
        {
            Shown.Add((dialogueType, message));
            return dialogueType == DialogType.Question ? DialogResponse.Yes : DialogResponse.Ok;
        }

        public void DisplayException(Exception ex) => Errors.Add(ex);

        /// <summary>The dialogs and windows shown; User acts in each dialog as the user would.</summary>
        public readonly List<object> Dialogs = new List<object>();
        public Action<Screen> User = dialog => { };

        public DialogResponse ShowFinalisePeriodDialog(bool fromBulkImport = false) => DialogResponse.Cancel;
        public bool? DisplayDialog<T>(DialogBase<T> dialog) where T : class, new() { Dialogs.Add(dialog); return null; }
        public bool? DisplayDialog<T>(bool displayCaption = false) where T : Screen => DisplayDialog(IoC.Get<T>(), displayCaption);
        public bool? DisplayWindow(Screen window, bool isModal = false) { Dialogs.Add(window); return null; }

        /// <summary>As SolneTra.Common.UI's dialog host: the dialog's Parent is a screen whose window result is returned.</summary>
        public bool? DisplayDialog(Screen dialog, bool displayCaption = true)
        {
            Dialogs.Add(dialog);
            var window = new UserAtWindow.Window();
            dialog.Parent = Host(window);
            ScreenExtensions.TryActivate(dialog);
            User(dialog);
            return window.DialogResult;
        }

        public static Screen Host(UserAtWindow.Window window)
        {
            var host = new Screen();
            host.AttachView(window);
            return host;
        }
        public void DisplayValidationErrors(IEnumerable<DataValidation> validations) => Errors.Add(new Exception(string.Join(", ", validations.Select(v => v.ErrorMessage))));
    }

    /// <summary>
    /// The desktop program's account screens as its bootstrapper composes them (SolneTra.Desktop.UI by a TypeCatalog, since it
    /// holds WPF types), with the Mailer pointed at the stand-in server. The shell is the event catcher: the
    /// view last navigated to, and the banner. Screens that IoC cannot give here (their types hold WPF types)
    /// come back null and are only recorded in Asked.
    /// </summary>
    [Collection("Database")]
    public abstract class DesktopTest : DatabaseTest, IAsyncLifetime
    {
        protected readonly StandInServer Server = new StandInServer().Start();
        protected readonly Catcher<ChangeViewEvent> Shell = new Catcher<ChangeViewEvent>();
        internal readonly Messages Messages = new Messages();
        protected readonly List<string> Asked = new List<string>();

        protected DesktopTest()
        {
            foreach (var setting in Server.Settings)
            {
                AppSettings.Remove(setting.Key);
                AppSettings.Add(setting.Key, setting.Value);
            }
            Events.Subscribe(Shell);
            var container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(DataRepository).Assembly), new AssemblyCatalog(typeof(MailManager).Assembly),
                new TypeCatalog(typeof(NotificationService), typeof(Logger), typeof(ScreenNavigationService), typeof(TutorialService),
                    typeof(CreateAccountViewModel), typeof(LoginViewModel), typeof(LoginProfileViewModel),
                    typeof(SettingsContainerViewModel), typeof(GeneralSettingsViewModel), typeof(DataViewModel),
                    typeof(PaymentsViewModel), typeof(PermissionContainerViewModel), typeof(SystemPermissionsViewModel),
                    typeof(ClientPermissionsViewModel), typeof(VatPermissionsViewModel), typeof(EvalVersionViewModel),
                    typeof(DoVspImportViewModel), typeof(BulkImportViewModel))));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(Events);
            batch.AddExportedValue<IWindowManager>(new UserAtWindow());
            batch.AddExportedValue<IMessagingService>(Messages);
            container.Compose(batch);
            IoC.GetInstance = (type, key) =>
            {
                Asked.Add(type.Name);
                return container.GetExportedValues<object>(string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(type) : key).FirstOrDefault();
            };
            Data = container.GetExportedValue<IDataRepository>();
        }

        /// <summary>The settings as the program starts them, with the SendGrid key of the local settings file.</summary>
        public async Task InitializeAsync()
        {
            await WithLocalSettingsAsync(() => Data.Settings.InitialiseAsync(true), (LocalSettingFileKey.SendGridApiKey, "SG.solnetra"));
        }

        /// <summary>
        /// The appSettings Mono has read from the config file: it builds ConfigurationManager.AppSettings anew from
        /// them on each read, so they are changed there.
        /// </summary>
        private static KeyValueConfigurationCollection AppSettings
        {
            get
            {
                _ = ConfigurationManager.AppSettings;
                var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return ((Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
            }
        }

        public Task DisposeAsync()
        {
            foreach (var setting in Server.Settings) AppSettings.Remove(setting.Key);
            Server.Dispose();
            return Task.CompletedTask;
        }

        protected Screen Showing => Shell.Received.Last().View;

        protected (DialogType Type, string Text) LastMessage => Messages.Shown.Last();

        /// <summary>The code in the last mail to the address (mails sent by an async void step may come late).</summary>
        protected async Task<string> MailedCodeAsync(string email)
        {
            for (var i = 0; i < 100 && !Server.SendGrid.Mails.Any(m => m.To.Contains(email)); i++) await Task.Delay(50);
            return Regex.Match(Server.SendGrid.Mails.Last(m => m.To.Contains(email)).Text, @"is: (\w+)").Groups[1].Value;
        }

        protected async Task<AccountStatus> StatusOfAsync(string email) => (await Data.Users.GetUserByEmailAsync(email)).AccountStatus;
    }
}
