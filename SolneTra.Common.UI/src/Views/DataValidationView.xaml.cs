namespace SolneTra.Common.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DataValidationView.xaml
    /// </summary>
    public partial class DataValidationView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataValidationView"/> class.
        /// </summary>
        public DataValidationView()
        {
            // Layout only; content is bound by name from the view model.
            this.InitializeComponent();
        }
    }
}
