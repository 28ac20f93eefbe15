/*
 * Models one VAT return period for an HMRC period key. The figures come either from a stored
 * summary, recomputed by CalculateSummary in the constructor, or from a list of transactions. For
 * the list, base Calculate reruns on a thread-pool task after Initalise and after each add or
 * remove. Validate checks only the period key, and GetModel copies the resulting figures into a
 * new VatSummaryEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolneTra.Common.UI.Events;
using SolneTra.Common.UI.Helpers;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Common.UI.Model;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;
using SolneTra.Hmrc.Domain.Models.VAT;

namespace SolneTra.VAT.Model
{
    internal class VatPeriod : HmrcVatPeriod
    {
        /// <summary>
        /// Owned by this object: Initalise copies the caller's sequence with ToList, so later
        /// changes to the caller's collection are not seen here.
        /// </summary>
        private List<VatTransactionEntity> transactions;

        public VatPeriod()
        {
        }

        public VatPeriod(string hmrcPeriodId, VatSummaryEntity summary) : base(hmrcPeriodId, summary)
        {
            // Recomputes TotalVatDue and NetVatDue from the component figures as they stand once
            // the base constructor has run, then flags the period as built from a summary.
            this.CalculateSummary();
            this.IsUsingSummaryPeriod = true;
        }

        public bool IsUsingSummaryPeriod { get; set; }

        public async Task Initalise(string hmrcPeriodId, IEnumerable<VatTransactionEntity> transactions)
        {
            // A null sequence becomes an empty list, so later Add and Remove calls have a list to
            // work on.
            if (transactions == null)
            {
                this.transactions = new List<VatTransactionEntity>();
            }
            else
            {
                this.transactions = transactions.ToList();
            }
            this.PeriodKey = hmrcPeriodId;
            // The calculation runs on the thread pool; awaiting this method returns only after it
            // has finished.
            await Task.Run(() => { base.Calculate(transactions); });
        }

        public async Task AddTransaction(VatTransactionEntity transaction)
        {
            if (transaction != null)
            {
                // The list is created here if Initalise was never called, as with the
                // parameterless constructor.
                if (this.transactions == null)
                {
                    this.transactions = new List<VatTransactionEntity>();
                }
                this.transactions.Add(transaction);
                await Task.Run(() => { base.Calculate(transactions); });
            }
        }

        /// <summary>
        /// A null transaction is ignored. List.Remove drops only the first equal item, and a
        /// transaction that is not in the list still triggers a recalculation.
        /// </summary>
        public async Task RemoveTransaction(VatTransactionEntity transaction)
        {
            if (transaction != null && this.transactions != null)
            {
                this.transactions.Remove(transaction);
                await Task.Run(() => { base.Calculate(this.transactions); });
            }
        }
        public List<ValidationError> Validate()
        {
            List<ValidationError> retVal = new List<ValidationError>();
            // Only the period key is checked, so an empty list means the period is valid.
            if (string.IsNullOrEmpty(this.PeriodKey))
            {
                retVal.Add(new ValidationError("PeriodKey", "The HMRC VAT period must have a valid period key. Ensure the VAT period is correctly linked to an HMRC obligation"));
            }

            return retVal;
        }

        /// <summary>
        /// NetVatDue is always the absolute difference, so it does not show which way the money
        /// goes. For example, 300 due and 120 reclaimed gives 180, while 100 due and 150 reclaimed
        /// gives 50.
        /// </summary>
        public void CalculateSummary()
        {
            this.TotalVatDue = this.VatDueSales + this.VatDueAcquisitions;
            if (this.TotalVatDue > this.VatReclaimedCurrPeriod)
            {
                this.NetVatDue = this.TotalVatDue - this.VatReclaimedCurrPeriod;
            }
            else
            {
                this.NetVatDue = this.VatReclaimedCurrPeriod - this.TotalVatDue;
            }
        }

        /// <summary>
        /// Copies the current figures into a new entity linked to periodId; no transactions are
        /// carried over.
        /// </summary>
        public VatSummaryEntity GetModel(int periodId)
        {
            return new VatSummaryEntity()
            {
                VatPeriodId = periodId,
                VatDueSales = this.VatDueSales,
                VatDueAcquisitions = this.VatDueAcquisitions,
                TotalVatDue = this.TotalVatDue,
                VatReclaimedCurrPeriod = this.VatReclaimedCurrPeriod,
                NetVatDue = this.NetVatDue,
                TotalValueSalesExVAT = this.TotalValueSalesExVAT,
                TotalValuePurchasesExVAT = this.TotalValuePurchasesExVAT,
                TotalValueGoodsSuppliedExVAT = this.TotalValueGoodsSuppliedExVAT,
                TotalAcquisitionsExVAT = this.TotalAcquisitionsExVAT
            };
        }
    }
}
