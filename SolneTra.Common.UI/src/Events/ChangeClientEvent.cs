/*
 * Immutable message that carries a client id and a flag saying whether to skip the API lookup.
 */
using SolneTra.Domain;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.Events
{
    public class ChangeClientEvent
    {
        public ChangeClientEvent(int clientId, bool skipApiLookup)
        {
            ClientId = clientId;
            SkipApiLookup = skipApiLookup;
        }

        public int ClientId { get; }
        public bool SkipApiLookup { get; }
    }
}
