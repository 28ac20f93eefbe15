/*
 * Maps the PhoneContact table, which holds a typed phone number for a client with a primary flag,
 * and carries the AuditableTable marker.
 */
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("PhoneContact")]
    [AuditableTable]
    public class PhoneContactEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public PhoneContactType Type { get; set; }
        /// <summary>
        /// Limits the number to 50 characters, for both validation and the column size.
        /// </summary>
        [MaxLength(50)]
        public string PhoneNumber { get; set; }
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Not stored; the flag exists only on the object in memory.
        /// </summary>
        [NotMapped]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Returns the enum name, then a colon and a space, then the number; a null number leaves
        /// just the prefix.
        /// </summary>
        public override string ToString()
        {
            return Type.ToString() + ": " + PhoneNumber;
        }
    }
}
