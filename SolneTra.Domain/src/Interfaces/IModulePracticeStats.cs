using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces
{
    /// <summary>
    /// Provides an interface so that stats created from within a module can still be injected back
    /// into the program.
    /// </summary>
    public interface IModulePracticeStats
    {
        /// <summary>
        /// The priority of this stat panel being injected into the Client Home Screen
        /// </summary>
        int Priority { get; }


        /// <summary>
        /// Should the stat panel be displayed on start up 
        /// </summary>
        bool DisplayScreen { get; }

        /// <summary>
        /// The name of the module
        /// </summary>
        string ModuleName { get; }

        /// <summary>
        /// Get all update periods stats for a month and year
        /// </summary>
        /// <param name="month">Month to search for</param>
        /// <param name="year">Year to search for</param>
        /// <returns>update period (key) and count for type (value)</returns>
        Task<IEnumerable<KeyValuePair<string, int>>> GetUpdatePeriodStatsForMonthAsync(int month, int year);

        /// <summary>
        /// Count of obligations past their due date for this module.
        /// </summary>
        int ObligationsOverdue { get; }

        /// <summary>
        /// Reloads the values shown by this stat panel.
        /// </summary>
        Task RefreshDetailsAsync();
    }
}
