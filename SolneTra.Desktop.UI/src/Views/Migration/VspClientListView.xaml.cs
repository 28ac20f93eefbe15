/*
 * Only InitializeComponent runs here; the view is defined in markup.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Migration
{
    public partial class VspClientListView : UserControl
    {
        public VspClientListView()
        {
            InitializeComponent();
        }
    }
}
