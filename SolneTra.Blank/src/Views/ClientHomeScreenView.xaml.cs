/*
 * Code-behind for a WPF user control; its constructor only builds the content defined in markup.
 */
using SolneTra.Blank.ViewModels;
using SolneTra.Common.UI;
using System.Windows.Controls;

namespace SolneTra.Blank.Views
{
    public partial class ClientHomeScreenView : UserControl
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ClientHomeScreenView()
        {
            // Loads the control's XAML content; elements named in the markup stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
