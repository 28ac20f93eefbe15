using Caliburn.Micro;
using SolneTra.Desktop.UI.Interfaces;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    internal class PaymentsViewModel : Screen, ISettingTab
    {
        public Task SaveDetailsAsync() => Task.CompletedTask;

        public int TabId => 4;
    }
}
