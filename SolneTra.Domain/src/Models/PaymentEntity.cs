/*
 * Maps the Payment table: an amount of a given payment type for a client.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("Payment")]
    public class PaymentEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public PaymentType PaymentType { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Null when no received date is recorded.
        /// </summary>
        public DateTime? Received { get; set; }
    }
}
