using System.Windows.Controls;

namespace SolneTra.Import.Sage.Views
{
    /// <summary>
    /// Interaction logic for SummaryImportView.xaml
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    public partial class SummaryImportView : UserControl
    {
        /// <summary>
        /// The view is matched to SummaryImportViewModel by Caliburn.Micro naming, and x:Name
        /// values bind to its members.
        /// </summary>
        public SummaryImportView()
        {
            InitializeComponent();
        }
    }
}
