namespace SolneTra.Desktop.UI.Views.Settings
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LicenceSettingsView
    /// </summary>
    public partial class LicenceSettingsView : UserControl
    {
        #region Constructors
        /// <summary>
        /// Caliburn.Micro binds the x:Name buttons and grids to view model members of the same
        /// name.
        /// </summary>
        public LicenceSettingsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
