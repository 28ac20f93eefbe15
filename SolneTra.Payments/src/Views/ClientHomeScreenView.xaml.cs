using System.Windows.Controls;

namespace SolneTra.Payments.Views
{
    /// <summary>
    /// Interaction logic for ClientHomeScreenView.xaml
    /// </summary>
    public partial class ClientHomeScreenView: UserControl
    {
        /// <summary> Initializes a new instance of the <see cref="ClientHomeScreenView"/> class.</summary>
        public ClientHomeScreenView()
        {
            // Loads the XAML; the named controls and bindings exist only after this call.
            InitializeComponent();
        }
    }
}
