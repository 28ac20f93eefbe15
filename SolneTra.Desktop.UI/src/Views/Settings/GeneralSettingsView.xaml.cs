/*
 * Code-behind for a WPF user control. Its constructor only loads the XAML-defined layout, and it
 * has no further logic.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for GeneralSettingsView
    /// </summary>
    public partial class GeneralSettingsView : UserControl
    {
        #region Constructors
        public GeneralSettingsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
