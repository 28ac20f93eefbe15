/*
 * A WPF control whose constructor only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Users
{
    public partial class UpdateAccountEmailView : UserControl
    {
        public UpdateAccountEmailView()
        {
            InitializeComponent();
        }
    }
}
