/*
 * Code-behind that binds Caliburn conventions to each new view model and sends the phone and email
 * row buttons to the view model, together with that row's contact entity.
 */
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Domain.Models;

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

        private void DataContextHasChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Binding again on every non-null change keeps the conventions wired to the current
            // view model; a null DataContext is skipped.
            if (DataContext != null)
                Caliburn.Micro.ViewModelBinder.Bind(DataContext, this, null);
        }

        // The row actions take the clicked row's contact.
        private EditContactsViewModel Model => (EditContactsViewModel)DataContext;

        /// <summary>
        /// Inside a templated list row, the clicked element inherits the row item as its
        /// DataContext, so this casts that item to the expected contact type; a mismatched type
        /// throws.
        /// </summary>
        private static T Row<T>(object sender) => (T)((FrameworkElement)sender).DataContext;

        private void PhonePrimaryClick(object sender, RoutedEventArgs e) => Model.SetPhoneIsPrimary(Row<PhoneContactEntity>(sender));

        private void EmailPrimaryClick(object sender, RoutedEventArgs e) => Model.SetEmailIsPrimary(Row<EmailContactEntity>(sender));

        private void DeletePhoneClick(object sender, RoutedEventArgs e) => Model.DeletePhoneRow(Row<PhoneContactEntity>(sender));

        private void DeleteEmailClick(object sender, RoutedEventArgs e) => Model.DeleteEmailRow(Row<EmailContactEntity>(sender));
    }
}
