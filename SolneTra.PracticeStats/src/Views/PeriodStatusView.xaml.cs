using System.Windows;
using System.Windows.Controls;
using SolneTra.Domain.Models;
using SolneTra.PracticeStats.ViewModels;

namespace SolneTra.PracticeStats.Views
{
    /// <summary>
    /// Interaction logic for PeriodStatusView.xaml
    /// </summary>
    public partial class PeriodStatusView : UserControl
    {
        public PeriodStatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the period of the selected row (ViewPeriodAsyn takes the row as its argument).
        /// </summary>
        private async void ViewPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is PeriodStatusViewModel viewModel)
            {
                await viewModel.ViewPeriodAsyn(ClientPeriodData_Result.SelectedItem as ClientPeriodStatus);
            }
        }
    }
}
