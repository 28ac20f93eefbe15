using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{
    public partial class BusinessClientView : UserControl
    {
        public BusinessClientView()
        {
            // Builds the business fields and contact hosts, which are bound by x:Name.
            InitializeComponent();
        }
    }
}
