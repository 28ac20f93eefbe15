namespace SolneTra.Common.UI.Views.Shared
{
    /// <summary>
    /// Interaction logic for EditIncomeAndexpensesView.xaml
    /// </summary>
    public partial class EditIncomeAndexpensesView
    {
        /// <summary>
        /// Fields are bound by name to the view model.
        /// </summary>
        public EditIncomeAndexpensesView()
        {
            this.InitializeComponent();
        }
    }
}
