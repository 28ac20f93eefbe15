using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Common.UI.Services;
using SolneTra.Data;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Api;
using SolneTra.Hmrc.Api.ViewModels;
using SolneTra.Mailer;
using SolneTra.Services;
using SolneTra.StandIn;
using SolneTra.Tests.CommonUI;
using SolneTra.Tests.Data;
using Xunit;

namespace SolneTra.Tests.Api
{
    /// <summary>
    /// The HMRC, services and mail parts as the desktop bootstrapper composes them (SolneTra.Hmrc.Api by a TypeCatalog,
    /// since it holds WPF types), pointed by the app settings at a stand-in server started per test; the
    /// credentials come from the local settings file, and the signed-in owner has a business client.
    /// </summary>
    public abstract class ApiTest : DatabaseTest, IAsyncLifetime
    {
        protected const string Vrn = "123456789";
        protected readonly StandInServer Server = new StandInServer().Start();
        protected readonly UserAtWindow Window = new UserAtWindow();
        protected IDomainService Domain;
        protected IMailManager Mail;
        protected INotificationService Cloud;
        protected BusinessEntity Client;

        protected ApiTest()
        {
            foreach (var setting in Server.Settings) SetAppSetting(setting.Key, setting.Value);
            Window.User = SignInAtHmrc;
            Compose();
        }

        /// <summary>
        /// Sets (or with null removes) an appSetting where Mono keeps those it read from the config file: it builds
        /// ConfigurationManager.AppSettings anew from them on each read.
        /// </summary>
        protected static void SetAppSetting(string key, string value)
        {
            _ = ConfigurationManager.AppSettings;
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var settings = ((Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
            settings.Remove(key);
            if (value != null) settings.Add(key, value);
        }

        protected void Compose()
        {
            var container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(DataRepository).Assembly), new AssemblyCatalog(typeof(DomainService).Assembly),
                new AssemblyCatalog(typeof(MailManager).Assembly), new TypeCatalog(typeof(Logger), typeof(MessagingService), typeof(VatApi), typeof(VatApiDemo))));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(Events);
            batch.AddExportedValue<IWindowManager>(Window);
            container.Compose(batch);
            IoC.GetInstance = (type, key) => container.GetExportedValues<object>(string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(type) : key).First();
            Data = container.GetExportedValue<IDataRepository>();
            Licences = container.GetExportedValue<ILicenceService>();
            Domain = container.GetExportedValue<IDomainService>();
            Mail = container.GetExportedValue<IMailManager>();
            Cloud = container.GetExportedValue<INotificationService>();
        }

        public virtual async Task InitializeAsync()
        {
            // The local settings file as installed: the application's HMRC, AWS and SendGrid credentials.
            await WithLocalSettingsAsync(() => Data.Settings.InitialiseAsync(true),
                (LocalSettingFileKey.HmrcApiKey, "solnetra-client"), (LocalSettingFileKey.HmrcApiSecret, "solnetra-secret"), (LocalSettingFileKey.HmrcServerToken, "server-token"),
                (LocalSettingFileKey.AwsApiKey, "aws-key"), (LocalSettingFileKey.AwsApiSecret, "aws-secret"), (LocalSettingFileKey.SendGridApiKey, "SG.solnetra"));
            await SignInOwnerAsync();
            Client = Business("Acme Ltd", Vrn);
            await Data.Clients.SaveClientDetailsAsync(Client);
        }

        public Task DisposeAsync()
        {
            Server.Dispose();
            foreach (var setting in Server.Settings) SetAppSetting(setting.Key, null);
            File.Delete(EvalModeFile);
            return Task.CompletedTask;
        }

        protected static string EvalModeFile => Path.Combine(Path.GetDirectoryName(typeof(SolneTraFunctions).Assembly.Location), GlobalConstants.EvalModeFileName);

        /// <summary>
        /// The user at HMRC's sign-in window: the browser opens the page, the user grants access and HMRC
        /// redirects to the redirect URI with a code. The view hands that navigation to WebBrowserNavigating,
        /// whose WPF event arguments Mono cannot load, so the user here does what it does: keep the code, close.
        /// </summary>
        private void SignInAtHmrc(object model)
        {
            var signIn = (AuthorisationViewModel)model;
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var redirect = browser.GetAsync(signIn.WebAddress).Result.Headers.Location;
                Assert.StartsWith("http://localhost:9999", redirect.AbsoluteUri);
                typeof(AuthorisationViewModel).GetProperty("AccessCode").SetValue(signIn, System.Text.RegularExpressions.Regex.Match(redirect.Query, "code=([^&]+)").Groups[1].Value);
            }
            signIn.TryClose(true);
        }

        /// <summary>What the payment screen records once an order is complete, then activated.</summary>
        protected async Task BuyLicenceAsync()
        {
            var licence = new LicenceEntity { VisibleId = "SOLNE-1", Description = "VAT licence", Expires = DateTime.Now.Date.AddDays(365), LicenceType = LicenceType.VAT, NumberOfSubmissions = -1, NumberOfUsers = -1 };
            await Licences.InsertLicenceAsync(licence, new InvoiceDetailsEntity { LicenceKey = "SOLNE-1", InvoiceNumber = 1, DateOfIssue = DateTime.Now.Date });
            await Licences.ActivateLicenceAsync(licence.Id);
        }
    }
}
