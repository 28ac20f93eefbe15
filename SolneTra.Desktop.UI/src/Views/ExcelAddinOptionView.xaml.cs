/*
 * A WPF control whose constructor only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views
{
    public partial class ExcelAddinOptionView : UserControl
    {
        public ExcelAddinOptionView()
        {
            InitializeComponent();
        }
    }
}
