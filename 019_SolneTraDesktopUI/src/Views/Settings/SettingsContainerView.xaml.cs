using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsContainer
    /// </summary>
    public partial class SettingsContainerView : UserControl
    {
        #region Constructors
        /// <summary>
        /// ActiveItem shows the selected settings page; GoBackAsync binds by Caliburn.Micro
        /// convention.
        /// </summary>
        public SettingsContainerView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
