/*
 * A WPF control whose constructor only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    public partial class NewPaymentSummaryView : UserControl
    {
        public NewPaymentSummaryView()
        {
            InitializeComponent();
        }
    }
}
