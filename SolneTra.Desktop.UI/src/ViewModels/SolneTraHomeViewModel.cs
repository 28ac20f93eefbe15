/*
 * Hosts the home screen, storing whatever the imported MainClientViewModel's Initialize returns as
 * MainContent.
 */
using System.ComponentModel.Composition;

using Caliburn.Micro;

namespace SolneTra.Desktop.UI.ViewModels
{
    [Export(typeof(SolneTraHomeViewModel))]
    class SolneTraHomeViewModel : Conductor<Screen>
    {
        [ImportingConstructor]
        public SolneTraHomeViewModel(MainClientViewModel mainClientViewModel)
        {
            MainContent = mainClientViewModel.Initialize();
        }
        public MainClientViewModel MainContent { get; private set; }
    }
}
