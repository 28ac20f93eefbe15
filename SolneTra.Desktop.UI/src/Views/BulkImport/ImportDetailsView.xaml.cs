/*
 * Constructor-only code-behind; InitializeComponent loads the control's markup and nothing else
 * runs here.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.BulkImport
{
    public partial class ImportDetailsView : UserControl
    {
        public ImportDetailsView()
        {
            InitializeComponent();
        }
    }
}
