/*
 * Code-behind for a WPF user control. The constructor only loads the XAML layout, and nothing else
 * is defined.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for NewPaymentView
    /// </summary>
    public partial class NewPaymentView : UserControl
    {
        #region Constructors
        public NewPaymentView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
