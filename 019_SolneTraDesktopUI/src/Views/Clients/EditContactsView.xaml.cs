using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Desktop.UI.Views.Clients
{
    /// <summary>
    /// Interaction logic for EditContactsView.xaml
    /// </summary>
    public partial class EditContactsView : UserControl
    {
        public EditContactsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view is bound by hand whenever a non-null DataContext arrives, so named controls
        /// such as AddPhoneRow and OK attach to the new view model.
        /// </summary>
        private void DataContextHasChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
                Caliburn.Micro.ViewModelBinder.Bind(DataContext, this, null);
        }
    }
}
