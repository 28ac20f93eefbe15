/*
 * Code-behind that does nothing beyond loading the control's XAML on construction.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Migration
{
    public partial class DoVspImportView : UserControl
    {
        public DoVspImportView()
        {
            InitializeComponent();
        }
    }
}
