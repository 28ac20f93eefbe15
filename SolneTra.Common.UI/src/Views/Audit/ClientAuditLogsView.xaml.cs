namespace SolneTra.Common.UI.Views.Audit
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ClientAuditLogsView.xaml
    /// </summary>
    public partial class ClientAuditLogsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientAuditLogsView" /> class.
        /// </summary>
        public ClientAuditLogsView()
        {
            // Layout only; the grid and details pane bind by name to the view model.
            InitializeComponent();
        }
    }
}
