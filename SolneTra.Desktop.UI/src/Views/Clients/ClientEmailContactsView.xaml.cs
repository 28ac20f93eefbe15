/*
 * Plain user control code-behind: construction loads the markup, with no handlers or state.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{

    public partial class ClientEmailContactsView : UserControl
    {
        public ClientEmailContactsView()
        {
            InitializeComponent();
        }
    }
}
