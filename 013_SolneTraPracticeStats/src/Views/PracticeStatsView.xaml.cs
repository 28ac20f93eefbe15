using System.Windows.Controls;

namespace SolneTra.PracticeStats.Views
{
    /// <summary>
    /// Interaction logic for PracticeStatsView.xaml
    /// </summary>
    public partial class PracticeStatsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the view model is bound to this view by naming convention.
        /// </summary>
        public PracticeStatsView()
        {
            InitializeComponent();
        }
    }
}
