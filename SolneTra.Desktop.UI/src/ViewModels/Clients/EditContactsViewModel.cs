/*
 * Keeps editable lists of email and phone contacts for a dialog. When nothing is supplied, each
 * list starts with a single Work row; otherwise it holds the supplied rows that are not marked
 * deleted. Deleting a row flags it IsDeleted and drops it from the list only when it has never
 * been saved (Id 0), so saved rows stay for the caller to handle. OK tidies blank rows, makes sure
 * a live row is primary and calls closeDialog(true), while Cancel only calls closeDialog(false).
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using SolneTra.Common.UI.Extensions;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    public class EditContactsViewModel : Screen
    {
        private readonly IMessagingService messagingService;
        /// <summary>
        /// The callback receives true from OK and false from Cancel; what it does with that result
        /// is up to the dialog's owner.
        /// </summary>
        private readonly Action<bool> closeDialog;

        public EditContactsViewModel(ICollection<EmailContactEntity> emailContacts, ICollection<PhoneContactEntity> phoneContacts, IMessagingService messagingService, Action<bool> closeDialog)
        {
            this.closeDialog = closeDialog;
            this.messagingService = messagingService;

            EmailTypes = typeof(EmailContactType).ToList();
            PhoneTypes = typeof(PhoneContactType).ToList();

            // A null or empty input gives one default Work row.
            if (emailContacts == null || !emailContacts.Any())
            {
                EmailContacts = new BindableCollection<EmailContactEntity>()
                                    {
                                        new EmailContactEntity()
                                        {
                                            Type = EmailContactType.Work
                                        }
                                    };
            }
            else
            {
                // Only rows not marked deleted are shown. If every supplied row is marked deleted,
                // the list ends up empty rather than getting the default row.
                EmailContacts = new BindableCollection<EmailContactEntity>(emailContacts.Where(x => !x.IsDeleted));
            }

            if (phoneContacts == null || !phoneContacts.Any())
            {
                PhoneContacts = new BindableCollection<PhoneContactEntity>()
                                    {
                                        new PhoneContactEntity()
                                        {
                                            Type = PhoneContactType.Work
                                        }
                                    };
            }
            else
            {
                PhoneContacts = new BindableCollection<PhoneContactEntity>(phoneContacts.Where(x => !x.IsDeleted));
            }
        }

        public BindableCollection<EmailContactEntity> EmailContacts { get; private set; }

        public BindableCollection<PhoneContactEntity> PhoneContacts { get; private set; }

        public object EmailTypes { get; set; }

        public object PhoneTypes { get; set; }

        /// <summary>
        /// New rows default to the Work type and have Id 0, so deleting them or leaving them blank
        /// removes them outright.
        /// </summary>
        public void AddEmailRow()
        {
            this.EmailContacts.Add(new EmailContactEntity()
            {
                Type = EmailContactType.Work
            });
        }

        public void AddPhoneRow()
        {
            this.PhoneContacts.Add(new PhoneContactEntity()
            {
                Type = PhoneContactType.Work
            });
        }

        public void DeleteEmailRow(EmailContactEntity contact)
        {
            if(contact != null)
            {
                var response = messagingService.ShowMessage("Are you sure you wish to delete the selected email contact?", DialogType.Question);

                if (response == DialogResponse.Yes)
                {
                    // The flag is set before removal, so a saved row (non-zero Id) stays in the
                    // list marked deleted and is still visible to the caller.
                    contact.IsDeleted = true;

                    if (contact.Id == 0)
                    {
                        this.EmailContacts.Remove(contact);
                    }
                    // Refresh makes the view re-read the rows, so the changed IsDeleted state
                    // shows up even when nothing was removed.
                    this.EmailContacts.Refresh();
                }
            }
        }

        public void DeletePhoneRow(PhoneContactEntity contact)
        {
            if (contact != null)
            {
                var response = messagingService.ShowMessage("Are you sure you wish to delete the selected phone contact?", DialogType.Question);

                if (response == DialogResponse.Yes)
                {
                    contact.IsDeleted = true;

                    if (contact.Id == 0)
                    {
                        this.PhoneContacts.Remove(contact);
                    }

                    this.PhoneContacts.Refresh();
                }
            }
        }

        public void SetPhoneIsPrimary(PhoneContactEntity contact)
        {
            if (contact != null)
            {
                // Clearing every row first, deleted ones included, leaves exactly one primary. For
                // example, choosing the second of three rows gives false, true, false.
                foreach (var con in this.PhoneContacts)
                {
                    con.IsPrimary = false;
                }
                contact.IsPrimary = true;

                this.PhoneContacts.Refresh();
            }
        }

        public void SetEmailIsPrimary(EmailContactEntity contact)
        {
            if (contact != null)
            {
                foreach (var con in this.EmailContacts)
                {
                    con.IsPrimary = false;
                }
                contact.IsPrimary = true;

                this.EmailContacts.Refresh();
            }
        }

        /// <summary>
        /// Rows with a blank or whitespace-only value are flagged deleted before a primary is
        /// chosen: saved ones stay in the list for the caller to delete, unsaved ones are dropped.
        /// </summary>
        public void OK()
        {
            // Blank rows are collected first and removed afterwards, because removing from the
            // collection during the foreach would make the enumeration throw. For example, the
            // rows "a@x", "  " (Id 0) and "" (Id 5) become "a@x" plus a flagged Id 5 row.
            if (EmailContacts.Any())
            {
                var emailContacts = new List<EmailContactEntity>();
                foreach (var email in this.EmailContacts)
                {
                    // A null address or one that is only whitespace counts as blank.
                    if (email.EmailAddress == null || string.IsNullOrEmpty(email.EmailAddress.Trim()))
                    {
                        email.IsDeleted = true;
                        if (email.Id == 0)
                        {
                            emailContacts.Add(email);
                        }
                    }
                }
                // Only unsaved blank rows are removed here; saved blank rows stay in the list
                // flagged as deleted.
                this.EmailContacts.RemoveRange(emailContacts);
            }

            if (PhoneContacts.Any())
            {
                var phoneContacts = new List<PhoneContactEntity>();
                foreach (var phone in this.PhoneContacts)
                {
                    if (phone.PhoneNumber == null || string.IsNullOrEmpty(phone.PhoneNumber.Trim()))
                    {
                        phone.IsDeleted = true;
                        if (phone.Id == 0)
                        {
                            phoneContacts.Add(phone);
                        }
                    }
                }
                this.PhoneContacts.RemoveRange(phoneContacts);
            }

            // This runs after the cleanup, so if the primary row was just flagged deleted, the
            // first live row becomes primary. The flagged row keeps its own IsPrimary value. In
            // the example above, if the Id 5 row had been primary, "a@x" becomes primary.
            if (!this.EmailContacts.Any(x => x.IsPrimary && !x.IsDeleted))
            {
                var firstEmail = this.EmailContacts.FirstOrDefault(x => !x.IsDeleted);
                // When no live row remains, no row is made primary.
                if(firstEmail != null)
                {
                    firstEmail.IsPrimary = true;
                }
            }
            if (!this.PhoneContacts.Any(x => x.IsPrimary && !x.IsDeleted))
            {
                var firstPhone = this.PhoneContacts.FirstOrDefault(x => !x.IsDeleted);
                if (firstPhone != null)
                {
                    firstPhone.IsPrimary = true;
                }
            }

            // closeDialog is always called with true here, even when both lists end up empty.
            closeDialog(true);
        }

        public void Cancel()
        {
            closeDialog(false);
        }
    }
}
