using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views
{
    /// <summary>
    /// Interaction logic for EvalVersionView.xaml
    /// </summary>
    public partial class EvalVersionView : UserControl
    {
        /// <summary>
        /// Caliburn binds the NextAsync button by name to its view model.
        /// </summary>
        public EvalVersionView()
        {
            InitializeComponent();
        }
    }
}
