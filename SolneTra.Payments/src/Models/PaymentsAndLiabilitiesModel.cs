/*
 * Puts a payment or a liability into one row shape so both can sit in one list. The payment
 * constructor casts its payment type to LiabilityType and takes Received as the date. The
 * liability constructor takes the original and outstanding amounts, the due date and the covered
 * period. Description reads IsPayment to pick a fixed label or a label built from that period.
 */
using System;
using SolneTra.Domain;
using SolneTra.Domain.Models;

namespace SolneTra.Payments.Models
{
    internal class PaymentsAndLiabilitiesModel
    {
        /// <summary>
        /// Only the liability constructor sets these; for a payment they stay default(DateTime),
        /// which Description never reads because IsPayment is true.
        /// </summary>
        private readonly DateTime from;
        private readonly DateTime to;

        public PaymentsAndLiabilitiesModel(PaymentEntity entity)
        {
            this.IsPayment = true;
            this.LiabilityType = (LiabilityType)entity.PaymentType;
            this.Amount = entity.Amount;
            this.Date = entity.Received;
        }

        public PaymentsAndLiabilitiesModel(LiabilityEntity entity)
        {
            this.IsPayment = false;
            this.LiabilityType = entity.LiabilityType;
            this.Amount = entity.OriginalAmount;
            this.OutstandingAmount = entity.OutstandingAmount;
            this.Date = entity.Due;
            this.from = entity.From;
            this.to = entity.To;
        }

        public LiabilityType LiabilityType { get; set; }

        public decimal Amount { get; set; }

        public decimal? OutstandingAmount { get; set; }

        public DateTime? Date { get; set; }

        public bool IsPayment { get; private set; }

        public string Description
        {
            get
            {
                if (IsPayment)
                    return "Payment";

                return "Liability (" + from.ToString("dd/MM/yyyy") + " - " + to.ToString("dd/MM/yyyy") + ")";
            }
        }
    }
}
