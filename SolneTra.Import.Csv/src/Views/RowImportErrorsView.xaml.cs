using System.Windows.Controls;

namespace SolneTra.Import.Csv.Views
{
    /// <summary>
    /// Interaction logic for RowImportErrorsView.xaml
    /// </summary>
    public partial class RowImportErrorsView : UserControl
    {
        /// <summary>
        /// Builds the view listing rows that contain errors from its XAML.
        /// </summary>
        public RowImportErrorsView()
        {
            InitializeComponent();
        }
    }
}
