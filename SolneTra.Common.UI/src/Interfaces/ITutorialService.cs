/*
 * Declares the tutorial sections and a service that sets up a user's tutorial UI, shows tips for a
 * section with a vertical offset, moves on by tip id, and hides, skips or closes tips.
 */
using System.Threading.Tasks;

namespace SolneTra.Common.UI.Interfaces
{
    public enum TutorialSections
    {
        Home,
        Client,
        Vat,
        Submissions
    }

    public interface ITutorialService
    {
        Task InitialiseUserTutorialUIAsync(int userId);

        Task DisplayTutorialTipsForSectionAsync(TutorialSections section, int yOffset = 0);

        Task DisplayNextTutorialTipAsync(int tipId);

        Task HideTutorialTips();

        Task SkipTutorial();

        Task CloseCurrentTip(int id);
    }
}
