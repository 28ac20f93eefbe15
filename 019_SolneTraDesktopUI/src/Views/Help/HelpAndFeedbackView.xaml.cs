namespace SolneTra.Desktop.UI.Views.Help
{
    public partial class HelpAndFeedbackView
    {
        public HelpAndFeedbackView()
        {
            // Creates the named Version, Help and Close elements used for convention binding.
            InitializeComponent();
        }
    }
}
