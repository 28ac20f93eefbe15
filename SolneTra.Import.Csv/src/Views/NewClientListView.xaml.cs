using System.Windows.Controls;

namespace SolneTra.Import.Csv.Views
{
    /// <summary>
    /// Interaction logic for NewClientListView.xaml
    /// </summary>
    public partial class NewClientListView : UserControl
    {
        /// <summary>
        /// Builds the view listing clients to create from its XAML.
        /// </summary>
        public NewClientListView()
        {
            InitializeComponent();
        }
    }
}
