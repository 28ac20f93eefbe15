/*
 * Describes a settings tab that has an id and saves its details asynchronously.
 */
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.Interfaces
{
    interface ISettingTab
    {
        int TabId { get; }

        Task SaveDetailsAsync();
    }
}
