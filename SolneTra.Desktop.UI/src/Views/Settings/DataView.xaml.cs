/*
 * Code-behind for a WPF user control. The constructor only loads the XAML layout, and no other
 * behaviour is defined here.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for DataView.xaml
    /// </summary>
    public partial class DataView : UserControl
    {
        #region Constructor
        public DataView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
