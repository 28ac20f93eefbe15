/*
 * Decides where to go after the evaluation screen: to the VSP client import when such clients
 * exist, otherwise to the home view. MEF builds it through the private importing constructor.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels.Migration;
using SolneTra.Domain.Interfaces;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels
{
    [Export(typeof(EvalVersionViewModel))]
    class EvalVersionViewModel : Screen
    {
        private readonly IScreenNavigationService screenNavigationService;
        private readonly IDataRepository dataRepository;

        [ImportingConstructor]
        private EvalVersionViewModel(
            IScreenNavigationService screenNavigationService,
            IDataRepository dataRepository)
        {
            this.screenNavigationService = screenNavigationService;
            this.dataRepository = dataRepository;

        }

        public async Task NextAsync()
        {
            // The file scan runs only when the stored setting asks for the check; with the setting
            // off the file system is never touched and the home view is set.
            var hasVSPClients = dataRepository.Settings.DoVSPClientCheck;

            if (hasVSPClients)
                hasVSPClients = await Functions.HasVspClientFilesAsync();

            if (hasVSPClients)
                await screenNavigationService.NavigateToViewAsync<DoVspImportViewModel>();
            else
                await screenNavigationService.SetHomeViewAsync<SolneTraHomeViewModel>();
        }
    }
}
