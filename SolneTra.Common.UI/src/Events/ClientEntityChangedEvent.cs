/*
 * Message that pairs a changed client entity with its DBAction; private setters mean only the
 * constructor assigns them.
 */
using SolneTra.Domain;
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.Events
{
    public class ClientEntityChangedEvent
    {
        public ClientEntityChangedEvent(ClientEntity clientChanged, DBAction action)
        {
            Action = action;
            ClientChanged = clientChanged;
        }

        public DBAction Action { get; private set; }
        public ClientEntity ClientChanged { get; private set; }
    }
}
