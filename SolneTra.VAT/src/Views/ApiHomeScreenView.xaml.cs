using System.Windows.Controls;

namespace SolneTra.VAT.Views
{
    /// <summary>
    /// Interaction logic for ApiHomeScreenView.xaml
    /// </summary>
    public partial class ApiHomeScreenView : UserControl
    {
        /// <summary>
        /// Buttons in the XAML bind to view model methods of the same name by convention.
        /// </summary>
        public ApiHomeScreenView()
        {
            InitializeComponent();
        }
    }
}
