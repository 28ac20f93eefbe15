/*
 * Code-behind for the VAT summary view, exported through MEF under its own type, which only loads
 * its XAML content.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace SolneTra.VAT.Views
{
    /// <summary>
    /// Interaction logic for VatSummaryView.xaml
    /// </summary>
    [Export(typeof(VatSummaryView))]
    public partial class VatSummaryView : UserControl
    {
        public VatSummaryView()
        {
            InitializeComponent();
        }
    }
}
