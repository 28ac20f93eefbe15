/*
 * Code-behind with a constructor only; InitializeComponent builds everything declared in the
 * matching XAML.
 */
using System.Windows.Controls;
using SolneTra.Desktop.UI.Interfaces;

namespace SolneTra.Desktop.UI.Views.Permissions
{

    public partial class PermissionContainerView
    {
        public PermissionContainerView()
        {
            InitializeComponent();
        }
    }
}
