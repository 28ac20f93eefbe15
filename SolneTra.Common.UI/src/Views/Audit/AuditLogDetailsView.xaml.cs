namespace SolneTra.Common.UI.Views.Audit
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AuditLogDetailsView.xaml
    /// </summary>
    public partial class AuditLogDetailsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditLogDetailsView"/> class.
        /// </summary>
        public AuditLogDetailsView()
        {
            // Layout only; Previous and Next bind by name to view model methods.
            InitializeComponent();
        }
    }
}
