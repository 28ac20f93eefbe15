/*
 * Only calls InitializeComponent, so all layout and bindings come from the XAML.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{
    public partial class ClientDetailsView : UserControl
    {
        public ClientDetailsView()
        {
            InitializeComponent();
        }
    }
}
