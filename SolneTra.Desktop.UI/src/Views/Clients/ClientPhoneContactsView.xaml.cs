/*
 * Code-behind with only a constructor that loads the control's XAML content.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{

    public partial class ClientPhoneContactsView : UserControl
    {
        public ClientPhoneContactsView()
        {
            InitializeComponent();
        }
    }
}
