/*
 * Code-behind for a user control whose constructor only builds the XAML-defined content.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.BulkImport
{
    public partial class BulkImportView : UserControl
    {

        public BulkImportView()
        {
            InitializeComponent();
        }
    }
}
