using System.Windows.Controls;

namespace SolneTra.Import.Solar.Views
{
	/// <summary>
	/// Interaction logic for SummaryImportView.xaml
	/// </summary>
	public partial class SummaryImportView : UserControl
	{
		/// <summary>
		/// Named controls bind by Caliburn.Micro convention to the view model members of the same
		/// name.
		/// </summary>
		public SummaryImportView()
		{
			InitializeComponent();
		}
	}
}
