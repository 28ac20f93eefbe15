/*
 * Code-behind for a WPF user control. Its constructor only builds the content defined in XAML
 * through InitializeComponent, with no other behaviour.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for CreateNewUserView
    /// </summary>
    public partial class CreateNewUserView : UserControl
    {
        #region Constructors
        public CreateNewUserView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
