/*
 * A WPF control whose constructor only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Tutorial
{
    public partial class BasicListView : UserControl
    {
        public BasicListView()
        {
            InitializeComponent();
        }
    }
}
