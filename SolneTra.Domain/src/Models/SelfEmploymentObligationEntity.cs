/*
 * Maps auditable SelfEmploymentObligation rows: for a client and business id, an obligation type
 * with its period dates, a due date and a status held as text.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [AuditableTable]
    [Table("SelfEmploymentObligation")]
    public class SelfEmploymentObligationEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string HmrcBusiessId { get; set; }
        public SelfEmploymentObligationType ObligationType { get; set; }
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
        public DateTime DueDate { get; set; }
        /// <summary>
        /// This is nullable, so a row can exist before any received date is known.
        /// </summary>
        public DateTime? ReceivedDate { get; set; }
        public string HmrcStatus { get; set; }
    }
}
