/*
 * Maps auditable SupplementData rows that attach raw text data of a given SupplementType to a
 * period through PeriodId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [AuditableTable]
    [Table("SupplementData")]
    public class SupplementDataEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public SupplementType SupplementType { get; set; }
        public string RawData { get; set; }
    }
}
