/*
 * Holds the figures of one VAT return, keyed by period key, in the JSON shape used for HMRC. It
 * fills them in one of three ways: deserialised as-is, copied from a stored VAT summary, or
 * computed from VAT transactions by Calculate. The two filling constructors set Finalised to true;
 * the transaction form does so even when there are no transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SolneTra.Domain.Models;

namespace SolneTra.Hmrc.Domain.Models.VAT
{
    public class HmrcVatPeriod
    {
        /// <summary>
        /// Used for deserialisation; every figure starts at zero and Finalised is false.
        /// </summary>
        public HmrcVatPeriod()
        {
            
        }

        public HmrcVatPeriod(string hmrcPeriodId, VatSummaryEntity summary)
        {
            PeriodKey = hmrcPeriodId;

            // With a null summary only PeriodKey is set and Finalised stays false.
            if (summary != null)
            {
                VatDueSales = summary.VatDueSales;
                VatDueAcquisitions = summary.VatDueAcquisitions;
                TotalVatDue = summary.TotalVatDue;
                VatReclaimedCurrPeriod = summary.VatReclaimedCurrPeriod;
                NetVatDue = summary.NetVatDue;
                TotalValueSalesExVAT = summary.TotalValueSalesExVAT;
                TotalValuePurchasesExVAT = summary.TotalValuePurchasesExVAT;
                TotalValueGoodsSuppliedExVAT = summary.TotalValueGoodsSuppliedExVAT;
                TotalAcquisitionsExVAT = summary.TotalAcquisitionsExVAT;
                Finalised = true;
            }
        }

        public HmrcVatPeriod(string periodKey, IEnumerable<VatTransactionEntity> transactions)
        {
            PeriodKey = periodKey;
            Calculate(transactions);
            Finalised = true;
        }

        [JsonProperty(PropertyName = "periodKey")]
        public string PeriodKey { get; set; }
        [JsonProperty(PropertyName = "vatDueSales")]
        public decimal VatDueSales { get; set; }
        [JsonProperty(PropertyName = "vatDueAcquisitions")]
        public decimal VatDueAcquisitions { get; set; }
        [JsonProperty(PropertyName = "totalVatDue")]
        public decimal TotalVatDue { get; set; }
        [JsonProperty(PropertyName = "vatReclaimedCurrPeriod")]
        public decimal VatReclaimedCurrPeriod { get; set; }
        [JsonProperty(PropertyName = "netVatDue")]
        public decimal NetVatDue { get; set; }
        [JsonProperty(PropertyName = "totalValueSalesExVAT")]
        public decimal TotalValueSalesExVAT { get; set; }
        [JsonProperty(PropertyName = "totalValuePurchasesExVAT")]
        public decimal TotalValuePurchasesExVAT { get; set; }
        [JsonProperty(PropertyName = "totalValueGoodsSuppliedExVAT")]
        public decimal TotalValueGoodsSuppliedExVAT { get; set; }
        [JsonProperty(PropertyName = "totalAcquisitionsExVAT")]
        public decimal TotalAcquisitionsExVAT { get; set; }
        [JsonProperty(PropertyName = "finalised")]
        public bool Finalised { get; set; }

        /// <summary>
        /// Splits transactions into non-EC sales, EC sales and purchases, with each filter
        /// enumerating the input again; a null input leaves every figure at zero.
        /// </summary>
        protected void Calculate(IEnumerable<VatTransactionEntity> transactions)
        {
            if (transactions != null)
            {
                var sales = transactions.Where(x => x.TransactionType == VatTransactionType.Sale && !x.IsECTransaction)
                    .ToList();
                var ecSales = transactions.Where(x => x.TransactionType == VatTransactionType.Sale && x.IsECTransaction)
                    .ToList();
                var purchases = transactions.Where(x => x.TransactionType == VatTransactionType.Purchase)
                    .ToList();
                VatDueSales = sales.Sum(x => x.VatPaid);
                VatDueAcquisitions = ecSales.Sum(x => x.VatPaid);
                TotalVatDue = VatDueSales + VatDueAcquisitions;
                VatReclaimedCurrPeriod = purchases.Sum(x => x.VatPaid);
                // Holds the size of the difference whatever its sign: VAT due 100 and reclaimed
                // 150 give 50, as do 150 and 100.
                NetVatDue = TotalVatDue > VatReclaimedCurrPeriod ? TotalVatDue - VatReclaimedCurrPeriod : VatReclaimedCurrPeriod - TotalVatDue;
                // Net totals are rounded to whole units with Math.Round's default to-even rule, so
                // 10.5 gives 10 and 11.5 gives 12; the VAT figures above are not rounded. This
                // sales total includes EC sales.
                TotalValueSalesExVAT = Math.Round(sales.Sum(x => x.NetAmount) + ecSales.Sum(x => x.NetAmount));
                TotalValuePurchasesExVAT = Math.Round(purchases.Sum(x => x.NetAmount));
                // Counts EC sales only, a subset of the sales total.
                TotalValueGoodsSuppliedExVAT = Math.Round(ecSales.Sum(x => x.NetAmount));
                // Counts only purchases flagged as EC, a subset of the purchases total.
                TotalAcquisitionsExVAT = Math.Round(purchases.Where(y => y.IsECTransaction).Sum(x => x.NetAmount));      
            }
        }
    }
}
