/*
 * Per-user preferences, initialised for a user id, exposed as settable properties and written with
 * SaveAsync. Tutorial display state is tracked through separate asynchronous calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface IUserSettings
    {
        Task InitialiseAsync(int userId);
        Task SaveAsync();

        Task<IEnumerable<int>> GetDisplayedTutorialsAsync();
        Task SetTutorialAsDisplayedAsync(int id);
        Task SetSkipTutorialAsync();
        Task ResetTutorialAsync();

        int ClientDisplayType { get; set; }

        int FilterRangeVATPeriods { get; set; }
        int FilterRangePayments { get; set; }
        Task<bool> DoTutorialAsync();
    }
}
