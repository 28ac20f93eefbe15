/*
 * Per-ClientType contract that asynchronously creates a new client or edits a given ClientEntity.
 */
using System.Threading.Tasks;
using SolneTra.Domain;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.Interfaces
{
    public interface IClientModule
    {
        ClientType ClientType { get; }

        Task<ClientEntity> CreateNewClientAsync();

        Task<ClientEntity> EditClientAsync(ClientEntity client);
    }
}
