/*
 * Abstract base for client records, mapped to the Client table and marked AuditableTable;
 * BusinessEntity and IndividualEntity derive from it. It holds references, a four-line address
 * with postcode, status flags, an owner, notes and credential fields. The phone and email contact
 * collections are NotMapped, so this table mapping does not store them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [AuditableTable]
    [Table("Client")]
    public abstract class ClientEntity : ISolneTraEntity
    {
        public int Id { get; set; }

        [MaxLength(30)]
        public string Reference { get; set; }

        [MaxLength(10)]
        public string UTR { get; set; }

        [MaxLength(30)]
        public string Line1 { get; set; }

        [MaxLength(30)]
        public string Line2 { get; set; }

        [MaxLength(30)]
        public string Line3 { get; set; }

        [MaxLength(30)]
        public string Line4 { get; set; }

        [MaxLength(10)]
        public string Postcode { get; set; }

        [NotMapped]
        public ICollection<PhoneContactEntity> PhoneContacts { get; set; }
        [NotMapped]
        public ICollection<EmailContactEntity> EmailContacts { get; set; }

        public bool IsDeleted { get; set; }

        public bool Archived { get; set; }

        public bool DoNotActFor { get; set; }

        public int Owner { get; set; }

        public string Notes { get; set; }

        public byte[] Password { get; set; }

        public bool? OverrideHMRCCredentials { get; set; }

        public string AuthToken { get; set; }

        /// <summary>
        /// The base value is empty; both subclasses override it to build a name from their own
        /// fields.
        /// </summary>
        public virtual string DisplayName => string.Empty;
    }
}
