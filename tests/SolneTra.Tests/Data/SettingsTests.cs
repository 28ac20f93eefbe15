/*
 * Checks the settings service. It covers program-wide and per-user settings written and then read
 * back after StartProgram composes the services again on the same database. It also covers a bool
 * save under an unknown key, and the local settings file's keys landing in their typed slots.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Helpers;
using Xunit;

namespace SolneTra.Tests.Data
{
    [Collection("Database")]
    public class SettingsTests : DatabaseTest
    {
        /// <summary>
        /// Turns a SecureString back into plain text through SecureStringWrapper so the values can
        /// be compared.
        /// </summary>
        private static string Plain(SecureString value) => new SecureStringWrapper(value).ToString();

        [Fact]
        public async Task SettingsAndUserSettings_SavedAndReadBack()
        {
            var user = await SignInOwnerAsync();
            // Defaults on a new database: a recent-list count of 12, and the security pass for
            // unknown machines turned on.
            await Data.Settings.InitialiseAsync();
            Assert.Equal(12, Data.Settings.UserRecentListCount);
            Assert.True(Data.Settings.RequireSecurityPassForUnknownMachine);

            await Data.Settings.SaveSettingAsync("SystemEmailAddress", "vat@practice.example");
            await Data.Settings.SaveSettingAsync("RequireSecurityPassForUnknownMachine", false);
            // This overload keys the setting to the user id rather than to the program.
            await Data.Settings.SaveSettingAsync(user.Id, "LastView", "Clients");
            await Data.Settings.UserSettings.InitialiseAsync(user.Id);
            Data.Settings.UserSettings.FilterRangeVATPeriods = 24;
            Data.Settings.UserSettings.ClientDisplayType = 1;
            await Data.Settings.UserSettings.SaveAsync();
            // Tutorial 3 is marked as displayed by its own call, apart from SaveAsync.
            await Data.Settings.UserSettings.SetTutorialAsDisplayedAsync(3);

            StartProgram();
            await Data.Settings.InitialiseAsync();
            await Data.Settings.UserSettings.InitialiseAsync(user.Id);
            Assert.Equal("vat@practice.example", Data.Settings.SystemEmailAddress);
            Assert.False(Data.Settings.RequireSecurityPassForUnknownMachine);
            // Saved as "LastView" but read as "lastview", so the lookup is expected to ignore
            // case.
            Assert.Equal("Clients", Data.Settings.GetSetting(user.Id, "lastview"));
            Assert.Equal(24, Data.Settings.UserSettings.FilterRangeVATPeriods);
            Assert.Equal(1, Data.Settings.UserSettings.ClientDisplayType);
            Assert.Equal(new[] { 3 }, await Data.Settings.UserSettings.GetDisplayedTutorialsAsync());
        }

        [Fact]
        public async Task SaveBoolSetting_UnknownKeyIsStoredThenRefused()
        {
            // The save throws for a key with no matching setting, yet the test expects the value
            // to have been stored first. Reading it under id 0 gives true.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Data.Settings.SaveSettingAsync("NoSuchFlag", true));

            Assert.True(Data.Settings.GetBoolSettingValue(0, "NoSuchFlag"));
        }

        [Fact]
        public async Task LocalSettingsFile_DeclaredKeysReachTheirSlots()
        {
            // The file holds these six keys for the length of the call and is put back afterwards.
            // LoadRemoteSettingsFile is synchronous, so it is wrapped to return a completed task.
            await WithLocalSettingsAsync(() => { Data.Settings.LoadRemoteSettingsFile(); return Task.CompletedTask; },
                (LocalSettingFileKey.HmrcApiKey, "client-id"), (LocalSettingFileKey.HmrcApiSecret, "client-secret"),
                (LocalSettingFileKey.HmrcServerToken, "server-token"), (LocalSettingFileKey.AwsApiKey, "aws-key"),
                (LocalSettingFileKey.AwsApiSecret, "aws-secret"), (LocalSettingFileKey.SendGridApiKey, "mail-key"));

            Assert.Equal("client-id", Plain(Data.Settings.HmrcApiConfig.ClientId));
            Assert.Equal("client-secret", Plain(Data.Settings.HmrcApiConfig.ClientSecret));
            Assert.Equal("server-token", Plain(Data.Settings.HmrcApiConfig.ServerToken));
            Assert.Equal("aws-key", Plain(Data.Settings.AwsSettings.AwsApiKey));
            Assert.Equal("aws-secret", Plain(Data.Settings.AwsSettings.AwsApiSecret));
            Assert.Equal("mail-key", Plain(Data.Settings.SystemEmailKey));
        }
    }
}
