/*
 * WPF user control that only loads its XAML; Caliburn.Micro pairs it by name with
 * BulkVatImportContainerViewModel.
 */
using System.Windows.Controls;

namespace SolneTra.Import.Csv.Views
{
    /// <summary>
    /// Interaction logic for BulkVatImportContainerView.xaml
    /// </summary>
    public partial class BulkVatImportContainerView : UserControl
    {
        public BulkVatImportContainerView()
        {
            InitializeComponent();
        }
    }
}
