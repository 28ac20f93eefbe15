/*
 * Maps the VatSummary table, which holds the return figures for one VAT period, and carries the
 * AuditableTable marker. Validate checks two arithmetic rules between the figures and returns a
 * message for each rule that fails, so an empty list means both hold.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System;
using SolneTra.Domain.Attributes;
using SolneTra.Domain.Interfaces;
using System.ComponentModel.DataAnnotations;

namespace SolneTra.Domain.Models
{
    [Table("VatSummary")]
    [AuditableTable]
    public class VatSummaryEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int VatPeriodId { get; set; }
        public decimal VatDueSales { get; set; }
        public decimal VatDueAcquisitions { get; set; }
        public decimal TotalVatDue { get; set; }
        public decimal VatReclaimedCurrPeriod { get; set; }
        public decimal NetVatDue { get; set; }
        public decimal TotalValueSalesExVAT { get; set; }
        public decimal TotalValuePurchasesExVAT { get; set; }
        public decimal TotalValueGoodsSuppliedExVAT { get; set; }
        public decimal TotalAcquisitionsExVAT { get; set; }

        /// <summary>
        /// Each check adds its own message independently, so zero, one or two messages come back.
        /// The method only reports and changes no field.
        /// </summary>
        public IEnumerable<string> Validate()
        {
            var dataProblems = new List<string>();
            // Decimal comparison is exact: sales 20 plus acquisitions 5 requires a TotalVatDue of
            // exactly 25.
            if (TotalVatDue != (VatDueSales + VatDueAcquisitions))
            {
                dataProblems.Add("‘Total VAT due’ should be equal to the sum of ‘VAT due on sales’ and ‘VAT due on acquisitions from other EC Member States’");
            }

            // Abs makes the order irrelevant: total 100 with reclaimed 150 requires a NetVatDue of
            // 50, as does total 150 with reclaimed 100.
            if (NetVatDue != Math.Abs(TotalVatDue - VatReclaimedCurrPeriod))
            {
                dataProblems.Add("'Net VAT due' should be the difference between the largest and the smallest values among 'Total VAT due' and 'VAT reclaimed'");
            }

            return dataProblems;
        }
    }
}
