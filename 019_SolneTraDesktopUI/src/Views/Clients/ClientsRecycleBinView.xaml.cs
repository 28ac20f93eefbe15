using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{

    public partial class ClientsRecycleBinView : UserControl
    {
        public ClientsRecycleBinView()
        {
            // Creates the read-only grid and the Close button, bound by name.
            InitializeComponent();
        }
    }
}
