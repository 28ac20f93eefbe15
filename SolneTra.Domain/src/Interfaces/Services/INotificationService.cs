/*
 * Contract for sending notifications about terms acceptance, account creation and updates and
 * telemetry, and for deleting details held under a database id. No state is held here.
 */
using SolneTra.Domain.Models;
using System.Threading.Tasks;

namespace SolneTra.Domain.Interfaces.Services
{
    /// <summary>
    /// A service to send notifications
    /// </summary>
    public interface INotificationService
    {
        Task TermsAcceptanceAsync(string email, string databaseId, string globalId);
        Task AccountCreatedAsync(CompanyDetailsModel details, string databaseId);
        Task AccountUpdatedAsync(CompanyDetailsModel details);
        Task SendTelemetryDetailsAsync();
        Task DeleteDetailsForDatabaseIdAsync(string databaseId);
    }
}
