/*
 * Maps the AuditTrailLogItem table. Each row holds a property name with its original and new
 * values stored as strings, grouped under an AuditTrailLogId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("AuditTrailLogItem")]
    public class AuditTrailLogItem : ISolneTraEntity
    {
        public int Id { get; set; }
        public int AuditTrailLogId { get; set; }
        public string PropertyName { get; set; }
        public string OriginalValue { get; set; }
        public string NewValue { get; set; }
    }
}
