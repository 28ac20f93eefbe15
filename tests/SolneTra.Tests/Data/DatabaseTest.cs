using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Data;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using SolneTra.Domain.Models;
using SolneTra.Tests.Domain;
using Xunit;

namespace SolneTra.Tests.Data
{
    /// <summary>The tests sharing the database file named by App.config's DataPath run one at a time.</summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// Each test starts on a new database file, with SolneTra.Data's services as MEF composes them
    /// (the event aggregator and SolneTra.Common.UI's logger as the desktop bootstrapper supplies them). A derived
    /// class needs [Collection("Database")] itself: xunit does not inherit it.
    /// </summary>
    public abstract class DatabaseTest
    {
        protected const string OwnerEmail = "owner@practice.example";
        protected readonly EventAggregator Events = new EventAggregator();
        protected IDataRepository Data;
        protected IPermissionService Permissions;
        protected ILicenceService Licences;
        protected ISystemNotificationService Notifications;

        protected DatabaseTest()
        {
            Directory.CreateDirectory(SolneTraFunctions.GetDatabaseFolder());
            File.Delete(SolneTraFunctions.GetDatabasePath(false));
            StartProgram();
        }

        /// <summary>A new composition on the same database, as at the next start of the program.</summary>
        protected void StartProgram()
        {
            var container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(DataRepository).Assembly), new TypeCatalog(typeof(Logger))));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(Events);
            container.Compose(batch);
            Data = container.GetExportedValue<IDataRepository>();
            Permissions = container.GetExportedValue<IPermissionService>();
            Licences = container.GetExportedValue<ILicenceService>();
            Notifications = container.GetExportedValue<ISystemNotificationService>();
        }

        protected static SecureString Secure(string text) => SolneTraFunctionsTests.Secure(text);

        /// <summary>
        /// Runs the action with the local settings file (locals.dat) holding these values as the installer writes
        /// them, then puts the file back. An unawaited settings load of an earlier test may still hold the file
        /// open, so the write waits for it.
        /// </summary>
        protected static async Task WithLocalSettingsAsync(Func<Task> action, params (LocalSettingFileKey Key, string Value)[] settings)
        {
            var file = Path.Combine(SolneTraFunctions.GetWorkingFolderPath(), "locals.dat");
            var lines = settings.Select(x => SolneTraFunctions.Encrypt(x.Key + "=::=" + SolneTraFunctions.Encrypt(string.Join(";", x.Value.Select(c => (int)c))))).ToArray();
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    var existing = File.Exists(file) ? File.ReadAllBytes(file) : null;
                    File.WriteAllLines(file, lines);
                    try
                    {
                        await action();
                    }
                    finally
                    {
                        if (existing == null) File.Delete(file); else File.WriteAllBytes(file, existing);
                    }
                    return;
                }
                catch (IOException) when (attempt < 20)
                {
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>A user as the create-account screens add one: pending, then given a password and activated.</summary>
        protected async Task<UserEntity> AddActiveUserAsync(string email, string name, int? roleId)
        {
            var user = await Data.Users.AddNewUserAsync(new UserEntity { GlobalId = Guid.NewGuid(), AccountStatus = AccountStatus.Pending, DisplayName = name, Email = email, RoleId = roleId, VerificationCode = SolneTraFunctions.HashString("ABC123") });
            await Data.Users.UpdateUserPasswordAsync(Secure("Secret#1"), user.Id);
            await Data.Users.UpdateAccountStatusToActiveAsync(user.Id);
            return user;
        }

        /// <summary>The first account (System Administrator, no role), signed in.</summary>
        protected async Task<UserEntity> SignInOwnerAsync()
        {
            await AddActiveUserAsync(OwnerEmail, "Olive Owner", null);
            return await Data.Users.SignInAsync(OwnerEmail, Secure("Secret#1"), Environment.MachineName, true);
        }

        protected static BusinessEntity Business(string name, string vatNumber) =>
            new BusinessEntity { ClientName = name, VATNumber = vatNumber, BusinessType = BusinessType.LimitedCompany };
    }
}
