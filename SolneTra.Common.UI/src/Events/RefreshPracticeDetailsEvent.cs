/*
 * Carries no data; the event's type alone is the signal.
 */
namespace SolneTra.Common.UI.Events
{

    public class RefreshPracticeDetailsEvent
    {
        public RefreshPracticeDetailsEvent()
        {
         
        }

    }
}
