/*
 * Has only a constructor, which calls InitializeComponent to build the control tree from its
 * markup.
 */
using System.Windows.Controls;
using SolneTra.Desktop.UI.Interfaces;

namespace SolneTra.Desktop.UI.Views.Permissions
{
    /// <summary>
    /// Interaction logic for VatPermissionsView.xaml
    /// </summary>
    public partial class VatPermissionsView
    {
        public VatPermissionsView()
        {
            InitializeComponent();
        }
    }
}
