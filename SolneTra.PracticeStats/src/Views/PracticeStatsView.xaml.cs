using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using SolneTra.PracticeStats.ViewModels;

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

        /// <summary>
        /// Hands the clicked slice to the view model's DataClickCommand as the chart point it expects.
        /// </summary>
        private void Slice_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PracticeStatsViewModel)?.DataClickCommand.Execute(new ChartPoint { SeriesView = (sender as FrameworkElement)?.DataContext as ISeriesView });
        }
    }
}
