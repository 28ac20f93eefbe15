/*
 * Wraps a phone contact entity as a bindable model. The entity constructor copies its fields in,
 * and GetDomainModel copies them back into a new entity; IsPrimary is the only property that
 * raises change notification.
 */
using SolneTra.Domain.Models;
using Caliburn.Micro;

namespace SolneTra.Desktop.UI.Model
{
    public class PhoneContactModel : PropertyChangedBase
    {
        private bool isPrimary;

        public PhoneContactModel()
        {
        }

        /// <summary>
        /// A null entity leaves every property at its default, the same as the parameterless
        /// constructor.
        /// </summary>
        public PhoneContactModel(PhoneContactEntity entity)
        {
            if (entity != null)
            {
                this.Id = entity.Id;
                this.ClientId = entity.ClientId;
                this.Type = entity.Type;
                this.PhoneNumber = entity.PhoneNumber;
                this.IsPrimary = entity.IsPrimary;
            }
        }

        public int Id { get; set; }

        public int ClientId { get; set; }

        public PhoneContactType Type { get; set; }

        public string PhoneNumber { get; set; }
        
        public bool IsPrimary
        {
            get
            {
                return this.isPrimary;
            }
            set
            {
                // Notification fires only on a real change, so assigning the current value raises
                // no event.
                if (this.isPrimary != value)
                {
                    this.isPrimary = value;
                    this.NotifyOfPropertyChange(() => this.IsPrimary);
                }
            }
        }

        /// <summary>
        /// Exists only on the model: neither constructor sets it and GetDomainModel does not copy
        /// it into the entity.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Builds a new entity each call, so later edits to the model do not reach an entity
        /// returned earlier.
        /// </summary>
        public PhoneContactEntity GetDomainModel()
        {
            return new PhoneContactEntity
                   {
                       ClientId = this.ClientId,
                       PhoneNumber = this.PhoneNumber,
                       Id = this.Id,
                       IsPrimary = this.IsPrimary,
                       Type = this.Type
                   };
        }

        /// <summary>
        /// Mobile is shown as the bare word; any other type becomes "Phone " followed by its enum
        /// name.
        /// </summary>
        public string Description => this.Type == PhoneContactType.Mobile ? "Mobile" : "Phone " + this.Type;
    }
}
