/*
 * Constructor-only code-behind; the control's content and bindings are all defined in XAML.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Help
{
    public partial class EmailFeedbackView : UserControl
    {
        public EmailFeedbackView()
        {
            InitializeComponent();
        }
    }
}
