/*
 * Holds one VAT rate for a VAT type over an effective date span. The constructor sets every value,
 * and the getter-only properties keep them fixed from then on.
 */
using SolneTra.Domain.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    public class VatRateEntity
    {
        public VatRateEntity(DateTime effectiveFrom, DateTime? effectiveTo, VatType vatType, decimal rate)
        {
            EffectiveFrom = effectiveFrom;
            EffectiveTo = effectiveTo;
            VatType = vatType;
            Rate = rate;
        }

        public DateTime EffectiveFrom { get; }
        /// <summary>
        /// Null when no end date is given.
        /// </summary>
        public DateTime? EffectiveTo { get; }
        public VatType VatType { get; }
        public decimal Rate { get; }
    }
}
