/*
 * Code-behind for the clipboard import view; it adds no logic beyond building the layout declared
 * in XAML.
 */
using System.Windows.Controls;

namespace SolneTra.Import.Views
{
    /// <summary>
    /// Interaction logic for ImportFromClipboardView.xaml
    /// </summary>
    public partial class ImportFromClipboardView : UserControl
    {
        public ImportFromClipboardView()
        {
            InitializeComponent();
        }
    }
}
