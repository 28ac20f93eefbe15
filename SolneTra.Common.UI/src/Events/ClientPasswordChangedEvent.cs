/*
 * Immutable message that carries a client id and whether that client is protected, both set by the
 * constructor.
 */
using SolneTra.Domain;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.Events
{
    public class ClientPasswordChangedEvent
    {
        public ClientPasswordChangedEvent(int clientId, bool isProtected)
        {
            ClientId = clientId;
            IsProtected = isProtected;
        }

        public int ClientId { get; }
        public bool IsProtected { get; }
    }
}
