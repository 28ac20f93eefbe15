/*
 * Maps InvoiceDetail rows: descriptions, a licence key, an invoice number, an issue date, item,
 * net, VAT, gross and discount amounts, and the discount and VAT rates. Every amount is stored as
 * given; nothing here derives one from another.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("InvoiceDetail")]
    public class InvoiceDetailsEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string SubDescription { get; set; }
        public string LicenceKey { get; set; }
        public int InvoiceNumber { get; set; }
        public decimal ItemAmount { get; set; }
        public decimal NetAmount { get; set; }
        public decimal VATAmount { get; set; }
        public decimal GrossAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal DiscountRate { get; set; }
        public decimal VATRate { get; set; }
        public DateTime DateOfIssue { get; set; }
    }
}
