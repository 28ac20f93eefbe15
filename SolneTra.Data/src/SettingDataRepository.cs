/*
 * Gathers the application's settings in one place: run-mode flags come from marker files beside
 * the assembly, database-backed values are cached by InitialiseAsync, and API credentials come
 * from a local settings reader. Until InitialiseAsync has run, the cached database properties keep
 * their type defaults (false, 0 or null). When it runs without waiting, HmrcApiConfig, AwsSettings
 * and SystemEmailKey are filled on a background task and may still be null just after it returns.
 * Single reads and writes open their own SolneTraContext, while the company-detail methods batch
 * their changes into one context and one SaveChanges. The anti-fraud date file is read once in the
 * constructor and rewritten by SetAntiFraudHeaderNextCheckDate.
 */
namespace SolneTra.Data
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Threading.Tasks;
    using Domain;
    using Domain.Hmrc.Interfaces;
    using Domain.Interfaces;
    using Domain.Models;
    using Models;

    internal class SettingDataRepository : SettingBase, ISettingDataRepository
    {
        /// <summary>
        /// File name, resolved against the assembly folder, that holds the next date on which the
        /// anti-fraud header check is due.
        /// </summary>
        private const string AntiFraudLog = "antifraud.dat";



        /// <summary>
        /// Run-mode flags are read only once, here. A flag file that is added or removed next to
        /// the assembly takes effect only on the next start.
        /// </summary>
        public SettingDataRepository(AuditDetails auditDetails)
        {
            // CodeBase is a URI, so it is turned into a local file path before its directory is
            // taken; the flag files are looked up in that folder.
            var localFolder =
              Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            this.IsRunningInDevMode = File.Exists(Path.Combine(localFolder, "dev.mode"));
            // Evaluation mode comes from SolneTraFunctions.RunInEvalMode, not from a flag file
            // like the other modes.
            this.IsRunningEvaluationMode = SolneTraFunctions.RunInEvalMode();
            this.IsRunningCTMode = File.Exists(Path.Combine(localFolder, "ct.mode"));
            // True when the anti-fraud file is missing or its stored date has passed.
            this.DoAntiFraudHeaderCheck = this.GetAntiFraudHeaderCheck(Path.Combine(localFolder, SettingDataRepository.AntiFraudLog));
            this.DoIndividuals = File.Exists(Path.Combine(localFolder, "individuals.mode"));
        }



        /// <summary>
        /// The three run-mode flags have no setter and are fixed once the constructor finishes.
        /// </summary>
        public bool IsRunningInDevMode { get; }

        public bool IsRunningEvaluationMode { get; }

        public bool IsRunningCTMode { get; }

        /// <summary>
        /// Has a private setter because SetAntiFraudHeaderNextCheckDate turns it off during the
        /// session.
        /// </summary>
        public bool DoAntiFraudHeaderCheck { get; private set; }
        public bool DoIndividuals { get; private set; }

        /// <summary>
        /// Stays null until LoadRemoteSettingsFile has run, whether that happens inline or on the
        /// background task started by InitialiseAsync.
        /// </summary>
        public IHmrcApiConfiguration HmrcApiConfig { get; private set; }

        public IUserSettings UserSettings { get; private set; }

        public IAwsSettings AwsSettings { get; private set; }

        public string AuthToken { get; private set; }

        public int UserRecentListCount { get; private set; }

        public int PeriodHmrcSyncDays { get; private set; }

        public bool UserCanCreateOwnAccount { get; private set; }

        public bool RequireSecurityPassForUnknownMachine { get; private set; }

        public bool EnforceStrongPasswordPolicy { get; private set; }

        public bool DoVSPClientCheck { get; private set; }

        public string SystemEmailAddress { get; private set; }
        public string SystemEmailAddressName { get; private set; }
        /// <summary>
        /// Filled from the local settings reader, not from the database, so it follows the same
        /// timing as HmrcApiConfig.
        /// </summary>
        public SecureString SystemEmailKey { get; private set; }

        public bool DisplayedVatExcelAddinUI { get; private set; }

        public bool HasCompanyDetails { get; private set; }

        /// <summary>
        /// Each call opens and disposes its own context, so reading several keys this way costs one
        /// database round trip per key.
        /// </summary>
        public string GetSetting(int userId, string key)
        {
            using (var context = new SolneTraContext())
            {
                return this.GetStringSetting(context, key, userId);
            }
        }

        /// <summary>
        /// Same as the overload above, but with no user id, so it reads the global setting.
        /// </summary>
        public string GetSetting(string key)
        {
            using (var context = new SolneTraContext())
            {
                return this.GetStringSetting(context, key);
            }
        }

        public bool GetBoolSettingValue(int userId, string key, bool defaultValue = false)
        {
            var val = this.GetSetting(userId, key);
            // bool.Parse throws on any stored text other than "True" or "False", ignoring case.
            return string.IsNullOrEmpty(val) ? defaultValue : bool.Parse(val);
        }

        /// <summary>
        /// Per-user saves update no cached property; readers must fetch them again through
        /// GetSetting.
        /// </summary>
        public async Task SaveSettingAsync(int userId, string key, string value)
        {
            await this.SaveSettingToDatabaseAsync(key, value, userId);
        }

        /// <summary>
        /// Only the three listed keys are mirrored in memory. Any other key is saved but has no
        /// cached property.
        /// </summary>
        public async Task SaveSettingAsync(string key, string value)
        {
            // The database write comes first, so if it throws the cached property keeps its old
            // value.
            await this.SaveSettingToDatabaseAsync(key, value);
            switch (key)
            {
                case "AuthToken":
                    this.AuthToken = value;
                    break;
                case "SystemEmailAddress":
                    this.SystemEmailAddress = value;
                    break;
                case "SystemEmailAddressName":
                    this.SystemEmailAddressName = value;
                    break;
            }
        }

        public async Task SaveSettingAsync(string key, bool value)
        {
            // bool.ToString writes "True" or "False", which bool.Parse in GetBoolSettingValue
            // reads back.
            await this.SaveSettingToDatabaseAsync(key, value.ToString());
            switch (key)
            {
                case "DoVSPClientCheck":
                    this.DoVSPClientCheck = value;
                    break;
                case "UserCanCreateOwnAccount":
                    this.UserCanCreateOwnAccount = value;
                    break;
                case "RequireSecurityPassForUnknownMachine":
                    this.RequireSecurityPassForUnknownMachine = value;
                    break;
                case "EnforceStrongPasswordPolicy":
                    this.EnforceStrongPasswordPolicy = value;
                    break;
                // An unknown key throws only after it has already been written to the database.
                default:
                    throw new InvalidOperationException("Unknown setting key");
            }
        }

        public async Task SetVATExcelAddinAsDisplayedAsync()
        {
            // The key includes the machine name, so the add-in UI flag is tracked per machine. For
            // example, host PC1 gives "DisplayedVatExcelAddinUI_PC1".
            await this.SaveSettingToDatabaseAsync((String.Format("{0}_{1}", "DisplayedVatExcelAddinUI", Environment.MachineName)),
                true.ToString());
            // The cached flag is set only after the save has completed.
            this.DisplayedVatExcelAddinUI = true;
        }

        public async Task SaveCompanyDetailsAsync(CompanyDetailsModel details)
        {
            // A null model saves nothing. All fields go in one SaveChanges, so they are stored
            // together or not at all.
            if (details != null)
            {
                using (var context = new SolneTraContext())
                {
                    // The id is stored as text and read back at 424 by handing the COMPANY_ID
                    // string to the CompanyDetailsModel constructor.
                    this.SaveSetting(context, "COMPANY_ID", details.Id.ToString());
                    this.SaveSetting(context, "COMPANY_TITLE", details.Title);
                    this.SaveSetting(context, "COMPANY_FIRSTNAME", details.FirstName);
                    this.SaveSetting(context, "COMPANY_SURNAME", details.Surname);
                    this.SaveSetting(context, "COMPANY_COMPANYNAME", details.CompanyName);
                    this.SaveSetting(context, "COMPANY_EMAIL", details.Email);
                    this.SaveSetting(context, "COMPANY_TELEPHONE", details.Telephone);
                    this.SaveSetting(context, "COMPANY_MOBILE", details.Mobile);
                    this.SaveSetting(context, "COMPANY_ADDRESSLINE1", details.AddressLine1);
                    this.SaveSetting(context, "COMPANY_ADDRESSLINE2", details.AddressLine2);
                    this.SaveSetting(context, "COMPANY_TOWN", details.Town);
                    this.SaveSetting(context, "COMPANY_COUNTY", details.County);
                    this.SaveSetting(context, "COMPANY_POSTCODE", details.Postcode);
                    this.SaveSetting(context, "COMPANY_COUNTRY", details.Country);
                    // Nothing reaches the database until this call; the SaveSetting calls above
                    // only add or mark entities in the context.
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        public async Task RemoveCompanyDetailsAsync()
        {
            try
            {
                using (var context = new SolneTraContext())
                {
                    // Each RemoveSetting only marks its entity for deletion; the deletes run
                    // together at SaveChangesAsync.
                    this.RemoveSetting(context, "COMPANY_ID");
                    this.RemoveSetting(context, "COMPANY_TITLE");
                    this.RemoveSetting(context, "COMPANY_FIRSTNAME");
                    this.RemoveSetting(context, "COMPANY_SURNAME");
                    this.RemoveSetting(context, "COMPANY_COMPANYNAME");
                    this.RemoveSetting(context, "COMPANY_EMAIL");
                    this.RemoveSetting(context, "COMPANY_TELEPHONE");
                    this.RemoveSetting(context, "COMPANY_MOBILE");
                    this.RemoveSetting(context, "COMPANY_ADDRESSLINE1");
                    this.RemoveSetting(context, "COMPANY_ADDRESSLINE2");
                    this.RemoveSetting(context, "COMPANY_TOWN");
                    this.RemoveSetting(context, "COMPANY_COUNTY");
                    this.RemoveSetting(context, "COMPANY_POSTCODE");
                    this.RemoveSetting(context, "COMPANY_COUNTRY");

                    // Removing the company also deletes every user. Any failure is swallowed, so
                    // callers cannot tell whether anything was removed.
                    var users = context.Users.ToList();
                    // ToList loads every user into memory first so that RemoveRange can mark them
                    // all as deleted in this context.
                    context.Users.RemoveRange(users);

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
            catch
            {// Intentionally left blank
            }
        }

        public async Task<CompanyDetailsModel> GetCompanyDetailsAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Every field is a separate awaited query on the same context, run one after
                // another in the order written.
                return new CompanyDetailsModel(await this.GetStringSettingAsync(context, "COMPANY_ID"))
                {
                    Title = await this.GetStringSettingAsync(context, "COMPANY_TITLE"),
                    FirstName = await this.GetStringSettingAsync(context, "COMPANY_FIRSTNAME"),
                    Surname = await this.GetStringSettingAsync(context, "COMPANY_SURNAME"),
                    CompanyName = await this.GetStringSettingAsync(context, "COMPANY_COMPANYNAME"),
                    Email = await this.GetStringSettingAsync(context, "COMPANY_EMAIL"),
                    Telephone = await this.GetStringSettingAsync(context, "COMPANY_TELEPHONE"),
                    Mobile = await this.GetStringSettingAsync(context, "COMPANY_MOBILE"),
                    AddressLine1 = await this.GetStringSettingAsync(context, "COMPANY_ADDRESSLINE1"),
                    AddressLine2 = await this.GetStringSettingAsync(context, "COMPANY_ADDRESSLINE2"),
                    Town = await this.GetStringSettingAsync(context, "COMPANY_TOWN"),
                    County = await this.GetStringSettingAsync(context, "COMPANY_COUNTY"),
                    Postcode = await this.GetStringSettingAsync(context, "COMPANY_POSTCODE"),
                    Country = await this.GetStringSettingAsync(context, "COMPANY_COUNTRY")
                };
            }
        }

        // ReSharper disable once RedundantAssignment
        public async Task InitialiseAsync(bool waitForLoad = false)
        {
            // All database-backed cached properties are read through one context and replaced
            // together on each call.
            using (var context = new SolneTraContext())
            {
                this.AuthToken = await this.GetStringSettingAsync(context, "AuthToken");
                // Default 12 recent items and 1 sync day apply when the global (user 0) setting is
                // absent.
                this.UserRecentListCount = await this.GetIntSettingAsync(context, "UserRecentListCount", 0, 12);
                this.PeriodHmrcSyncDays = await this.GetIntSettingAsync(context, "PeriodHmrcSyncDays", 0, 1);
                // Only RequireSecurityPassForUnknownMachine and DoVSPClientCheck default to true;
                // the other boolean settings default to false.
                this.UserCanCreateOwnAccount = await this.GetBoolSettingAsync(context, "UserCanCreateOwnAccount", 0, false);
                this.RequireSecurityPassForUnknownMachine = await this.GetBoolSettingAsync(context, "RequireSecurityPassForUnknownMachine", 0, true);
                this.EnforceStrongPasswordPolicy = await this.GetBoolSettingAsync(context, "EnforceStrongPasswordPolicy", 0, false);
                this.DoVSPClientCheck = await this.GetBoolSettingAsync(context, "DoVSPClientCheck", 0, true);
                // A fallback sender address and display name are used when no global value is
                // stored.
                this.SystemEmailAddress = await this.GetStringSettingAsync(context, "SystemEmailAddress", 0, 
                    "submissions@sender.example");
                this.SystemEmailAddressName = await this.GetStringSettingAsync(context, "SystemEmailAddressName", 0,
                    "MTD SolneTra");
                // Built the same way as the key written by SetVATExcelAddinAsDisplayedAsync, so
                // each machine reads its own flag.
                this.DisplayedVatExcelAddinUI = await this.GetBoolSettingAsync(context, String.Format("{0}_{1}",
                    "DisplayedVatExcelAddinUI", Environment.MachineName));
                // Company details count as present only when COMPANY_ID is set. The other fields
                // are not checked.
                this.HasCompanyDetails = !string.IsNullOrEmpty(await this.GetStringSettingAsync(context, "COMPANY_ID"));
                // A new UserSettings instance replaces the old one on every call.
                this.UserSettings = new UserSettings();
            }

            // ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
            if (waitForLoad)
            {
                // With waitForLoad set, the credentials are loaded on the calling thread before
                // InitialiseAsync completes.
                this.LoadRemoteSettingsFile();
            }
            else
            {
                // The task is neither awaited nor stored, so callers cannot tell when the
                // credentials are ready, and any exception it throws never reaches them.
                Task.Run(() =>
                           {
                               this.LoadRemoteSettingsFile();
                           });
            }
        }

        /// <summary>
        /// A new reader is built on every call, and all three credential objects are replaced at
        /// once.
        /// </summary>
        public void LoadRemoteSettingsFile()
        {
            var fileSettings = new LocalSettingsReader();
            this.HmrcApiConfig = new HmrcApiConfiguration(
                fileSettings.GetValue(LocalSettingFileKey.HmrcApiKey),
                fileSettings.GetValue(LocalSettingFileKey.HmrcApiSecret),
                fileSettings.GetValue(LocalSettingFileKey.HmrcServerToken));
            this.AwsSettings = new AwsSettings(fileSettings.GetValue(LocalSettingFileKey.AwsApiKey),
                fileSettings.GetValue(LocalSettingFileKey.AwsApiSecret));
            this.SystemEmailKey = fileSettings.GetValue(LocalSettingFileKey.SendGridApiKey);
        }

        public void SetAntiFraudHeaderNextCheckDate(DateTime nextCheck)
        {
            try
            {
                // Found the same way as in the constructor, so the file written here is the one
                // read on the next start.
                var localFolder =
                  Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                // Stored as day:month:year, the format that GetAntiFraudHeaderCheck parses.
                File.WriteAllText(Path.Combine(localFolder, SettingDataRepository.AntiFraudLog),
                    $"{nextCheck.Day}:{nextCheck.Month}:{nextCheck.Year}");
            }
            catch
            {// Intentionally left blank
            }
            finally
            {
                // Runs even if the write fails, so the check is suppressed for this session either
                // way.
                this.DoAntiFraudHeaderCheck = false;
            }
        }

        private void SaveSetting(SolneTraContext context, string key, string value)
        {
            // A null context makes this a silent no-op.
            if (context != null)
            {
                // Keys are matched and stored in upper case, always as global settings with user
                // id 0.
                var settingItem = context.Settings.FirstOrDefault(x => x.SettingKey == key.ToUpper() && x.UserId == 0);
                if (settingItem == null)
                {
                    // A new row is added with the upper-cased key and user id 0; the early return
                    // skips the modified flag, which an added entity does not need.
                    context.Settings.Add(new SettingEntity()
                    {
                        SettingKey = key.ToUpper(),
                        SettingValue = value,
                        UserId = 0
                    });
                    return;
                }

                // An existing global row is updated in place, so a key keeps a single global row.
                settingItem.SettingValue = value;
                // Marks the value as modified explicitly, so it is written on SaveChanges.
                context.Entry(settingItem).Property(x => x.SettingValue).IsModified = true;
            }
        }

        private void RemoveSetting(SolneTraContext context, string key)
        {
            if (context != null)
            {
                // Matching follows SaveSetting: upper-cased key and user id 0. A key that is not
                // found is ignored.
                var settingItem = context.Settings.FirstOrDefault(x => x.SettingKey == key.ToUpper() && x.UserId == 0);
                if (settingItem != null)
                {
                    context.Settings.Remove(settingItem);
                }
            }
        }

        /// <summary>
        /// Any exception, such as a non-numeric part, an impossible date or a read error, leaves
        /// the result false and skips the check.
        /// </summary>
        private bool GetAntiFraudHeaderCheck(string fullPath)
        {
            var result = false;
            try
            {
                if (File.Exists(fullPath))
                {
                    // Empty parts are dropped, so "5::3:2024" still splits into three parts.
                    var dateParts = File.ReadAllText(fullPath).Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    // A malformed file leaves the result false and skips the check. A missing file
                    // forces it.
                    if (dateParts.Count() == 3)
                    {
                        // The date counts as passed only after 23:59:59 on the stored day. For
                        // example, "5:3:2024" triggers the check from 6 March 2024 onwards.
                        var nextCheck = new DateTime(int.Parse(dateParts[2]), int.Parse(dateParts[1]), int.Parse(dateParts[0]), 23, 59, 59);
                        result = nextCheck < DateTime.Now; // Only run if it has passed.
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch
            {// Intentionally left blank
            }
            // Without an exception, the result is true when the file is missing or its date has
            // passed, and false otherwise.
            return result;
        }
    }
}
