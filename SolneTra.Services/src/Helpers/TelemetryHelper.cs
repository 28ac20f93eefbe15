/*
 * Gathers counts of business clients by type, users, roles and submissions by status, plus import
 * usage, the evaluation flag and the assembly version, into read-only properties for one telemetry
 * record. A caller builds it with the data repository and logger, awaits CollectDataAsync, and
 * reads the properties only if that returned true. Each private Set method queries one repository
 * area and fills only its own properties. Nothing is cached, so a second collection queries again
 * and overwrites the values.
 */
using SolneTra.Domain.Interfaces;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SolneTra.Services.Helpers
{
    internal class TelemetryHelper
    {
        private readonly IDataRepository dataRepository;
        private readonly ILogger logger;

        public TelemetryHelper(IDataRepository dataRepository, ILogger logger)
        {
            this.dataRepository = dataRepository;
            this.logger = logger;
        }

        public int TotalClientCount { get; private set; }
        public int SoleTradeCount { get; private set; }
        public int PartnershipCount { get; private set; }
        public int LimitedCompanyCount { get; private set; }
        public int NumberOfUsers { get; private set; }
        public int NumberOfRoles { get; private set; }
        public int PendingSubmissions { get; private set; }
        public int AcceptedSubmissions { get; private set; }
        public int RejectedSubmissions { get; private set; }
        public string ImportUsage { get; private set; }
        public string UsingEvaluation { get; private set; }

        public string Version
        {
            get
            {
                try
                {
                    Version v = Assembly.GetExecutingAssembly().GetName().Version;
                    return $"v{v.Major}.{v.Minor}.{v.Revision}";
                }
                catch { }
                return "N/A";
            }
        }

        /// <summary>
        /// The steps run in order and the first exception is logged and gives false. Properties
        /// filled by earlier steps keep their new values, while later ones keep their old or
        /// default values.
        /// </summary>
        public async Task<bool> CollectDataAsync()
        {
            try
            {
                await SetClientCountAsync();
                await SetUserCountAsync();
                await SetSubmissionCountAsync();
                ImportUsage = await dataRepository.VAT.GetImportUsageAsync();
                // Stored as the text of a bool, "True" or "False".
                UsingEvaluation = dataRepository.Settings.IsRunningEvaluationMode.ToString();
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return false;
        }

        private async Task SetClientCountAsync()
        {
            // Only clients that are BusinessEntity instances are counted at all, so
            // TotalClientCount can be lower than the number of clients the repository returns.
            var clients = (await dataRepository.Clients.GetAllClientsAsync()).Where(x => x is Domain.Models.BusinessEntity).Cast<Domain.Models.BusinessEntity>();
            TotalClientCount = clients.Count();
            SoleTradeCount = clients.Count(x => x.BusinessType == Domain.Models.BusinessType.SoleTrader);
            PartnershipCount = clients.Count(x => x.BusinessType == Domain.Models.BusinessType.Partnership);
            LimitedCompanyCount = clients.Count(x => x.BusinessType == Domain.Models.BusinessType.LimitedCompany);
        }

        private async Task SetUserCountAsync()
        {
            var users = await dataRepository.Users.GetAllUsersAsync();
            var roles = await dataRepository.Users.GetAllRolesAsync();
            NumberOfUsers = users.Count();
            NumberOfRoles = roles.Count();
        }

        private async Task SetSubmissionCountAsync()
        {
            var submissions = await dataRepository.Submissions.GetAllSubmissionsAsync();
            // A status of None counts as pending. A status other than None, Accepted or Rejected
            // is counted in none of the three totals.
            PendingSubmissions = submissions.Count(x => x.Status == Domain.Models.SubmissionStatus.None);
            AcceptedSubmissions = submissions.Count(x => x.Status == Domain.Models.SubmissionStatus.Accepted);
            RejectedSubmissions = submissions.Count(x => x.Status == Domain.Models.SubmissionStatus.Rejected);
        }
    }
}
