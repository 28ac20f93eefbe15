/*
 * Compile-time constants shared across the program: folder and file names, database file names,
 * the default email identity, role names and descriptions, web links, HMRC period flags, user
 * messages and a number format. Because these are const, each value is copied into every assembly
 * that uses it when that assembly compiles. A change therefore only takes effect once those
 * assemblies are rebuilt.
 */
namespace SolneTra.Domain
{
    public static class GlobalConstants
    {
        public const string CompanyName = "Contoso Tax Systems";

        public const string DefaultAppWorkingFolder = "MTD SolneTra";
        public const string DefaultModuleFolder = "Modules";
        public const string DefaultInvoiceFolder = "Invoices";

        public const string DatabaseFileName = "solnetra.dat";
        public const string DatabaseEvalFileName = "solnetra_eval.dat";
        public const string DatabaseConfigFileName = "datalocation.dat";
        public const string DatabasePasword = "<DATABASE_PASSWORD>";
        public const string EvalModeFileName = "eval.mode";

        public const string ExcelVatMappingFileName = "ExcelVatMapping.json";

        public const string DefaultSystemEmailAddress = "solnetra@vendor.example";

        public const string DefaultSystemEmailAddressName = "MTD SolneTra";

        public const string DefaultTheme = "Blue";
        public const int DefaultId = -1;

        /// <summary>
        /// Marker to indicate that an HMRC obligation period had been fulfilled
        /// </summary>
        public const string HMRCPeriodFulfilledStatusFlag = "F";
        /// <summary>
        /// Marker to indicate that an HMRC obligation period is still active
        /// </summary>
        public const string HMRCPeriodOpenStatusFlag = "O";

        public const string SystemAdminRoleName = "System Administrator";
        public const string SystemAdminRoleDescription = "A super user that has all permissions (this role can not be deleted or amended)";

        public const string AnonymousRoleName = "Anonymous";
        public const string AnonymousRoleDescription = "Anonymous role for when connecting to SolneTra from Excel add-in";

        public const string LocalSettingFileName = "locals.dat";
        /// <summary>
        /// A four-character separator, so splitting on it needs a string separator rather than a
        /// single char.
        /// </summary>
        public const string LineSplitter = "=::=";

        public const string NoInterentConnection = "Unable to preform action as there is no internet connection";

        public const string WebUrlTac = @"https://www.vendor.example/TermsAndConditions";
        public const string WebUrUpdateLive = @"https://www.vendor.example/download/SolneTra";
        public const string WebUrUpdateDev = @"https://www.vendor.example/download/SolneTraDev";

        /// <summary>
        /// Format of the reference number output in standard 0000001 format
        /// </summary>
        public const string ReferenceNumberFormat = "0000000";
    }
}
