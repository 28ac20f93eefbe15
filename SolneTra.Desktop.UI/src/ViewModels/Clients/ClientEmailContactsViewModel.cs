/*
 * Holds a client's email contacts as a bindable collection, which the business client editor
 * reads, replaces and prunes.
 */
namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    using Caliburn.Micro;
    using SolneTra.Domain.Models;
    using System.Collections.Generic;
    using System.Linq;

    internal class ClientEmailContactsViewModel : Screen
    {
        public ClientEmailContactsViewModel(ICollection<EmailContactEntity> emailContacts)
        {
            // A null input gives an empty collection, so callers can enumerate it without checks.
            if (emailContacts == null)
            {
                this.EmailContacts = new BindableCollection<EmailContactEntity>();
            }
            else
            {
                this.EmailContacts = new BindableCollection<EmailContactEntity>(emailContacts);
            }
        }

        public void SetDetails(ICollection<EmailContactEntity> emailContacts)
        {
            // Replaces the collection instead of editing it in place, so the property change must
            // be raised for bindings to pick up the new instance.
            this.EmailContacts = new BindableCollection<EmailContactEntity>(emailContacts);
            this.NotifyOfPropertyChange(() => this.EmailContacts);
        }

        public BindableCollection<EmailContactEntity> EmailContacts { get; private set; }

        public void RemoveDeletedItems()
        {
            // Flagged items are copied into a list first so the removal does not run while the
            // same collection is being enumerated.
            List<EmailContactEntity> remove = this.EmailContacts.Where(x => x.IsDeleted).ToList();
            this.EmailContacts.RemoveRange(remove);
        }
    }
}
