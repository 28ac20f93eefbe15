/*
 * Code-behind for the VAT period view, exported through MEF, which on load asks the shared
 * tutorial service to show tips for the VAT section.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.VAT.ViewModels;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace SolneTra.VAT.Views
{
    /// <summary>
    /// Interaction logic for VatPeriodView.xaml
    /// </summary>
    [Export(typeof(VatPeriodView))]
    public partial class VatPeriodView : UserControl
    {
        public VatPeriodView()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var scrollToViewIndex = 0;

            // A collapsed page header means less scrolling is needed, so the tips get an offset of
            // -75 instead of 0.
            if (PageHeader.Visibility == Visibility.Collapsed)
            {
                // don't need to scroll as much to compensate
                scrollToViewIndex = -75;
            }

            await IoC.Get<ITutorialService>().DisplayTutorialTipsForSectionAsync(Common.UI.Interfaces.TutorialSections.Vat, scrollToViewIndex);
        }
    }
}
