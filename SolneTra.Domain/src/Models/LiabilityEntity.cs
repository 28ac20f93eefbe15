/*
 * Maps the Liability table: an amount of a given liability type for a client over a From–To span,
 * with an optional outstanding amount and due date.
 */
using SolneTra.Domain.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("Liability")]
    public class LiabilityEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public LiabilityType LiabilityType { get; set; }
        public decimal OriginalAmount { get; set; }
        /// <summary>
        /// Nullable, so a missing outstanding figure stays distinct from zero.
        /// </summary>
        public decimal? OutstandingAmount { get; set; }
        public DateTime? Due { get; set; }
    }
}
