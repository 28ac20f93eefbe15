using System.Windows.Controls;

namespace SolneTra.Submissions.Views
{
    /// <summary>
    /// Interaction logic for VatPeriodRequestView.xaml
    /// </summary>
    public partial class VatPeriodRequestView : UserControl
    {
        /// <summary>
        /// Builds the return figure fields, each bound by its x:Name.
        /// </summary>
        public VatPeriodRequestView()
        {
            InitializeComponent();
        }
    }
}
