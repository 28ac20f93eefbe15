/*
 * Maps auditable SAUpdatePeriod rows: a client's period with start and end dates, a TypeOfBusiness
 * and an HmrcId string.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [AuditableTable]
    [Table("SAUpdatePeriod")]
    public class SAUpdatePeriodEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string HmrcId { get; set; }
        public TypeOfBusiness TypeOfBusiness { get; set; }
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
    }
}
