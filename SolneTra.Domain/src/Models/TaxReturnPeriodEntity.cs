/*
 * Maps auditable TaxReturnPeriod rows for a client and module: a period, a liability and an
 * integer status. Validate checks the two dates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [AuditableTable]
    [Table("TaxReturnPeriod")]
    public class TaxReturnPeriodEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public ModuleType ModuleType { get; set; }
        /// <summary>
        /// DateTime.MinValue stands for an unset date, and Validate reports it as missing.
        /// </summary>
        public DateTime PeriodStart { get; set; } = DateTime.MinValue;
        public DateTime PeriodEnd { get; set; } = DateTime.MinValue;
        public decimal Liability { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// Collects every failure rather than stopping at the first. An unset end date is also
        /// earlier than any set start date, so a set start with an unset end yields two PeriodEnd
        /// entries.
        /// </summary>
        public IEnumerable<DataValidation> Validate()
        {
            var list = new List<DataValidation>();
            if (PeriodStart == DateTime.MinValue) list.Add(new DataValidation("PeriodStart", "‘Period start date’ must have a value"));
            if (PeriodEnd == DateTime.MinValue) list.Add(new DataValidation("PeriodEnd", "‘Period end date’ must have a value"));
            if (PeriodEnd < PeriodStart) list.Add(new DataValidation("PeriodEnd", "‘Period end date’ must not be before the ‘Period start date’"));

            return list;
        }
    }
}
