using System.Windows.Controls;

namespace SolneTra.Submissions.Views
{
    /// <summary>
    /// Interaction logic for AcceptedResponseView.xaml
    /// </summary>
    public partial class AcceptedResponseView : UserControl
    {
        /// <summary>
        /// Builds the key/value list bound to ResponseValues by name.
        /// </summary>
        public AcceptedResponseView()
        {
            InitializeComponent();
        }
    }
}
