/*
 * A WPF window whose constructor only loads its markup through InitializeComponent.
 */
using System.Windows;

namespace SolneTra.Desktop.UI.Views
{
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
