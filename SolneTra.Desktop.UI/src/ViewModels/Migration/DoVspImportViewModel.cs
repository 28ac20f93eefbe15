/*
 * Asks whether clients should be imported from VSP. Yes opens the VSP client list. No first writes
 * false to the "DoVSPClientCheck" setting when DoNotAskAgain is ticked, then sets the home view.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using System.ComponentModel.Composition;

namespace SolneTra.Desktop.UI.ViewModels.Migration
{
    [Export(typeof(DoVspImportViewModel))]
    internal class DoVspImportViewModel : Screen
    {
        private readonly IScreenNavigationService navigationService;
        private readonly IDataRepository dataRepository;

        [ImportingConstructor]
        public DoVspImportViewModel(IScreenNavigationService navigationService, IDataRepository dataRepository)
        {
            this.navigationService = navigationService;
            this.dataRepository = dataRepository;
        }

        public bool DoNotAskAgain { get; set; }

        public async Task YesAsync()
        {
            await navigationService.NavigateToViewAsync<VspClientListViewModel>();
        }

        public async Task NoAsync()
        {
            if (DoNotAskAgain)
            {
                // This is the same setting key that VspClientListViewModel writes after an import,
                // so both paths record the same value.
                await dataRepository.Settings.SaveSettingAsync("DoVSPClientCheck", false);
            }
            await navigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
        }
    }
}
