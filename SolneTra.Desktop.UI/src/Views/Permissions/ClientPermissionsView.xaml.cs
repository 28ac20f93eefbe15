/*
 * Code-behind for a WPF user control. Its constructor only builds the XAML-defined layout through
 * InitializeComponent, and it holds no other logic.
 */
using System.Windows.Controls;


namespace SolneTra.Desktop.UI.Views.Permissions
{
    /// <summary>
    /// Interaction logic for ClientPermissionsView.xaml
    /// </summary>
    public partial class ClientPermissionsView : UserControl
    {
        #region Constructors
        public ClientPermissionsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
