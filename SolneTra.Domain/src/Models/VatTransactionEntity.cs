/*
 * Maps the VatTransaction table and carries the AuditableTable marker. A row holds a client's
 * transaction with its type, date, gross, net, VAT paid and rate, flags for calculation override
 * and EC status, and an optional link to an update period. Clone builds a separate copy.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;
using System.ComponentModel.DataAnnotations;
using SolneTra.Domain.Attributes;

namespace SolneTra.Domain.Models
{
    [Table("VatTransaction")]
    [AuditableTable]
    public class VatTransactionEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public VatTransactionType TransactionType { get; set; }
        public DateTime? TransactionDate { get; set; }
        public string Description { get; set; }
        public decimal GrossAmount { get; set; }
        public decimal NetAmount { get; set; }
        public decimal VatPaid { get; set; }
        public decimal VatRate { get; set; }
        /// <summary>
        /// Both flags start false on new instances.
        /// </summary>
        public bool OverrideCalculation { get; set; } = false;
        /// <summary>
        /// Null when the transaction is not tied to an update period.
        /// </summary>
        public int? UpdatePeriodId { get; set; }
        public bool IsECTransaction { get; set; } = false;

        /// <summary>
        /// Every property is a value type or a string, so the copy shares no mutable state with the
        /// source. It keeps the same Id, so it still refers to the same row.
        /// </summary>
        public VatTransactionEntity Clone()
        {
            var item = new VatTransactionEntity
            {
                Id = Id,
                ClientId = ClientId,
                TransactionType = this.TransactionType,
                TransactionDate = TransactionDate,
                Description = Description,
                GrossAmount = GrossAmount,
                NetAmount = NetAmount,
                VatPaid = VatPaid,
                VatRate = VatRate,
                OverrideCalculation = OverrideCalculation,
                UpdatePeriodId = UpdatePeriodId,
                IsECTransaction = IsECTransaction
            };

            return item;
        }
    }
}
