/*
 * Holds a client's phone contacts as a bindable collection, which the business client editor
 * reads, replaces and prunes.
 */
namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    using Caliburn.Micro;
    using SolneTra.Domain.Models;
    using System.Collections.Generic;
    using System.Linq;

    internal class ClientPhoneContactsViewModel : Screen
    {
        public ClientPhoneContactsViewModel(ICollection<PhoneContactEntity> phoneContacts)
        {
            // A null input gives an empty collection, so callers can enumerate it without checks.
            if (phoneContacts == null)
            {
                this.PhoneContacts = new BindableCollection<PhoneContactEntity>();
            }
            else
            {
                this.PhoneContacts = new BindableCollection<PhoneContactEntity>(phoneContacts);
            }
        }

        public void SetDetails(ICollection<PhoneContactEntity> phoneContacts)
        {
            // Replaces the collection instead of editing it in place, so the property change must
            // be raised for bindings to pick up the new instance.
            this.PhoneContacts = new BindableCollection<PhoneContactEntity>(phoneContacts);
            this.NotifyOfPropertyChange(() => this.PhoneContacts);
        }

        public BindableCollection<PhoneContactEntity> PhoneContacts { get; private set; }

        public void RemoveDeletedItems()
        {
            // Flagged items are copied into a list first so the removal does not run while the
            // same collection is being enumerated.
            List<PhoneContactEntity> remove = this.PhoneContacts.Where(x => x.IsDeleted).ToList();
            this.PhoneContacts.RemoveRange(remove);
        }
    }
}
