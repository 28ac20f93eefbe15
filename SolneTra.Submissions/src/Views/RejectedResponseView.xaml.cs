using System.Windows.Controls;

namespace SolneTra.Submissions.Views
{
    /// <summary>
    /// Interaction logic for RejectedResponseView.xaml
    /// </summary>
    public partial class RejectedResponseView : UserControl
    {
        /// <summary>
        /// Builds the error list bound to HmrcErrors by name.
        /// </summary>
        public RejectedResponseView()
        {
            InitializeComponent();
        }
    }
}
