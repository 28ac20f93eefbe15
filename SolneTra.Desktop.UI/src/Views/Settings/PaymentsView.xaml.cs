/*
 * Code-behind for a WPF user control. Its constructor only loads the XAML layout, and no other
 * logic is present.
 */
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for PaymentsView
    /// </summary>
    public partial class PaymentsView : UserControl
    {
        #region Constructors
        public PaymentsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
