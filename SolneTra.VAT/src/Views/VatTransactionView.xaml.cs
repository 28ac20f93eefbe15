using System.Windows.Controls;

namespace SolneTra.VAT.Views
{
    /// <summary>
    /// Interaction logic for VatTransactionView.xaml
    /// </summary>
    public partial class VatTransactionView : UserControl
    {
        /// <summary>
        /// Controls bind to view model members of the same name by convention.
        /// </summary>
        public VatTransactionView()
        {
            InitializeComponent();
        }
    }
}
