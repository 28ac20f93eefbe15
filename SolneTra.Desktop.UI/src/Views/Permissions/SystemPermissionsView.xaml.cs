/*
 * Carries no behaviour of its own: construction calls InitializeComponent, which creates the
 * elements and bindings from the XAML.
 */
using System.Windows.Controls;
using SolneTra.Desktop.UI.Interfaces;

namespace SolneTra.Desktop.UI.Views.Permissions
{
    /// <summary>
    /// Interaction logic for SystemPermissionsView.xaml
    /// </summary>
    public partial class SystemPermissionsView
    {
        public SystemPermissionsView()
        {
            InitializeComponent();
        }
    }
}
