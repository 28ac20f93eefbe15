using System.Windows.Controls;

namespace SolneTra.Import.Csv.Views
{
    /// <summary>
    /// Interaction logic for ProcessImportsView.xaml
    /// </summary>
    public partial class ProcessImportsView : UserControl
    {
        /// <summary>
        /// Builds the view that shows import processing from its XAML.
        /// </summary>
        public ProcessImportsView()
        {
            InitializeComponent();
        }
    }
}
