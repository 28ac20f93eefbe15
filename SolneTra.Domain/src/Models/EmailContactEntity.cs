/*
 * Maps auditable EmailContact rows that link a typed address to a client and flag the primary one.
 * IsDeleted is NotMapped, so it marks a contact only in memory.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [AuditableTable]
    [Table("EmailContact")]
    public class EmailContactEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public EmailContactType Type { get; set; }
        public string EmailAddress { get; set; }
        public bool IsPrimary { get; set; }

        [NotMapped]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gives the address followed by the enum name of Type in parentheses.
        /// </summary>
        public override string ToString()
        {
            return $"{EmailAddress} ({Type.ToString()})";
        }
    }
}
