using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{
    /// <summary>
    /// Interaction logic for IndividualClientView.xaml
    /// </summary>
    public partial class IndividualClientView : UserControl
    {
        /// <summary>
        /// Named controls bind to view model members by name.
        /// </summary>
        public IndividualClientView()
        {
            InitializeComponent();
        }
    }
}
