/*
 * Asynchronous data access for clients: loading by id or VAT number, typed loads as an individual
 * or a business, saving, and reading audit logs. It also covers removing contacts, soft and hard
 * deletion with an undo, listing deleted clients, and per-client password and auth token handling.
 * Passwords arrive as SecureString rather than plain strings.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using SolneTra.Domain.Models;
using SolneTra.Domain.Models.SelfEmployment;

namespace SolneTra.Domain.Interfaces
{
    public interface IClientDataRepository
    {
        Task<IEnumerable<ClientEntity>> GetAllClientsAsync();

        Task<ClientEntity> GetClientAsync(int id);
        Task<ClientEntity> GetClientFromVatNumberAsync(string vatNumber);
        Task<IndividualEntity> GetIndividualClientAsync(int id);
        Task<BusinessEntity> GetBusinessClientAsync(int id);

        Task<ClientEntity> SaveClientDetailsAsync(ClientEntity entity);

        /// <summary>
        /// Saves HMRC business details against the individual client given by individualId, and
        /// returns a ClientEntity.
        /// </summary>
        Task<ClientEntity> SaveIndividualBusinessAsync(HmrcBusinessDetails entity, int individualId);

        Task<IEnumerable<UserAuditTrailLog>> GetAuditLogsForClientAsync(int id);

        Task<IEnumerable<AuditTrailLogItem>> GetAuditLogDetailsAsync(int id);

        Task DeleteContactsAsync(IEnumerable<PhoneContactEntity> phoneContacts, IEnumerable<EmailContactEntity> emailContacts);

        Task DeleteClientSoftAsync(int clientId);

        Task DeleteClientHardAsync(int clientId);

        Task UndoDeletedClient(int clientId);

        Task<IEnumerable<DeletedClientModel>> GetDeletedClientsAsync();

        Task<bool> DoesClientPasswordMatchAsync(int clientId, SecureString password);

        Task<bool> IsClientPasswordProtectedAsync(int clientId);

        /// <summary>
        /// Returns a byte array instead of a bool or nothing; callers receive whatever the
        /// implementation produces for the new password.
        /// </summary>
        Task<byte[]> UpdateClientPasswordAsync(int clientId, SecureString password);

        Task SetClientAuthTokenAsync(int clientId, string token);
    }
}
