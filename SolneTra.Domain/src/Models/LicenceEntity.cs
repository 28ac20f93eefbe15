/*
 * Maps the Licence table: a licence with a visible id, a description, submission and user counts,
 * a type, an expiry date and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Licence")]
    public class LicenceEntity : ISolneTraEntity
    {
        public int Id { get; set; }

        public string VisibleId { get; set; }

        public string Description { get; set; }

        public int NumberOfSubmissions { get; set; }

        public int NumberOfUsers { get; set; }

        public LicenceType LicenceType { get; set; }

        public DateTime Expires { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// NotMapped, so this is neither stored nor loaded; it holds only what code sets on the
        /// object and is false after a load.
        /// </summary>
        [NotMapped]
        public bool HasInvoiceDetails { get; set; }
    }

}
