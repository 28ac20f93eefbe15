using System.Windows.Controls;

namespace SolneTra.Import.Csv.Views
{
    /// <summary>
    /// Interaction logic for SummaryVatImportView.xaml
    /// </summary>
    public partial class SummaryVatImportView : UserControl
    {
        /// <summary>
        /// Builds the view for importing a single summary from its XAML.
        /// </summary>
        public SummaryVatImportView()
        {
            InitializeComponent();
        }
    }
}
