/*
 * Holds the figures of a VAT return as read from JSON: nine amounts, a period key and a finalised
 * flag. Each JsonProperty ties a camelCase JSON key to its property. VatSubmissionPrinting turns a
 * stored submission's request text into this type and prints its fields.
 */
using Newtonsoft.Json;

namespace SolneTra.Printing.Models
{
    internal class HmrcVatPeriod
    {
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

        /// <summary>
        /// The four ExVAT totals are printed with a whole-number format. The five VAT amounts above
        /// keep two decimals.
        /// </summary>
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
    }
}
