/*
 * Wraps an email contact entity as a bindable model. The entity constructor copies its fields in,
 * and GetDomainModel copies them back into a new entity; IsPrimary is the only property that
 * raises change notification.
 */
using SolneTra.Domain.Models;
using Caliburn.Micro;

namespace SolneTra.Desktop.UI.Model
{
    public class EmailContactModel : PropertyChangedBase
    {
        private bool isPrimary;

        public EmailContactModel()
        {
        }

        /// <summary>
        /// A null entity leaves every property at its default, the same as the parameterless
        /// constructor.
        /// </summary>
        public EmailContactModel(EmailContactEntity entity)
        {
            if (entity != null)
            {
                this.Id = entity.Id;
                this.ClientId = entity.ClientId;
                this.Type = entity.Type;
                this.EmailAddress = entity.EmailAddress;
                this.IsPrimary = entity.IsPrimary;
            }
        }

        public int Id { get; set; }

        public int ClientId { get; set; }

        public EmailContactType Type { get; set; }

        public string EmailAddress { get; set; }
        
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
        public EmailContactEntity GetDomainModel()
        {
            return new EmailContactEntity
                   {
                       ClientId = this.ClientId,
                       EmailAddress = this.EmailAddress,
                       Id = this.Id,
                       IsPrimary = this.IsPrimary,
                       Type = this.Type
                   };
        }

        /// <summary>
        /// Appends the enum member's name, giving "Email " followed by the Type name.
        /// </summary>
        public string Description => "Email "+this.Type;
    }
}
