/*
 * Application settings: mode flags, feature switches, limits, credentials held as SecureString,
 * company details, and key-value settings stored globally or per user. Settings are read through
 * synchronous properties and getters, while every method named Save runs asynchronously.
 */
using SolneTra.Domain.Hmrc.Interfaces;
using SolneTra.Domain.Models;
using System;
using System.Security;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces
{
    public interface ISettingDataRepository
    {
        /// <summary>
        /// waitForLoad defaults to false when the argument is omitted.
        /// </summary>
        Task InitialiseAsync(bool waitForLoad = false);
        void LoadRemoteSettingsFile();

        IHmrcApiConfiguration HmrcApiConfig { get; }
        IUserSettings UserSettings { get; }
        IAwsSettings AwsSettings { get; }

        bool IsRunningInDevMode { get; }
        bool IsRunningEvaluationMode { get; }
        bool IsRunningCTMode { get; }

        bool DoAntiFraudHeaderCheck { get; }

        bool DoIndividuals { get; }

        string AuthToken{ get; }

        int UserRecentListCount { get; }

        int PeriodHmrcSyncDays { get; }

        bool UserCanCreateOwnAccount { get; }

        bool RequireSecurityPassForUnknownMachine { get; }

        bool EnforceStrongPasswordPolicy { get; }

        string SystemEmailAddress { get; }
        string SystemEmailAddressName { get; }

        SecureString SystemEmailKey { get; }

        bool DisplayedVatExcelAddinUI { get; }

        bool DoVSPClientCheck { get; }

        /// <summary>
        /// This overload reads a per-user value; the next one takes only the key.
        /// </summary>
        string GetSetting(int userId, string key);
        string GetSetting(string key);

        bool HasCompanyDetails { get; }
        /// <summary>
        /// The per-user boolean read; defaultValue is false unless a value is passed.
        /// </summary>
        bool GetBoolSettingValue(int userId, string key, bool defaultValue = false);

        /// <summary>
        /// The string saves come in a per-user form and a key-only form, matching the two
        /// GetSetting overloads; the bool form is key-only.
        /// </summary>
        Task SaveSettingAsync(int userId, string key, string value);

        Task SaveSettingAsync(string key, string value);

        Task SaveSettingAsync(string key, bool value);

        Task SetVATExcelAddinAsDisplayedAsync();

        Task SaveCompanyDetailsAsync(CompanyDetailsModel details);

        Task RemoveCompanyDetailsAsync();

        Task<CompanyDetailsModel> GetCompanyDetailsAsync();

        void SetAntiFraudHeaderNextCheckDate(DateTime nextCheck);
    }
}
