/*
 * Immutable message that pairs a module type with an integer id, both fixed at construction.
 */
using SolneTra.Domain;

namespace SolneTra.Common.UI.Events
{
    public class ChangeClientViewEvent
    {
        public ChangeClientViewEvent(ModuleType view,  int id)
        {
            View = view;
            Id = id;
        }

        public ModuleType View { get; }
        public int Id { get; }
    }
}
