/*
 * Immutable message that carries one UserRecentItem, which only the constructor sets.
 */
using SolneTra.Domain.Models;

namespace SolneTra.Common.UI.Events
{
    public class UserRecentListChangedEvent
    {

        public UserRecentListChangedEvent(UserRecentItem recentItem)
        {
            this.RecentItem = recentItem;
        }

        public UserRecentItem RecentItem { get; }
    }
}
