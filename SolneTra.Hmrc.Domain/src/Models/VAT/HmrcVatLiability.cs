/*
 * Binds one VAT liability from HMRC JSON, with its period as a nested TaxPeriod of from and to
 * dates. The outstanding amount and due date are nullable, so they stay null when the JSON lacks
 * them.
 */
using System;
using Newtonsoft.Json;

namespace SolneTra.Hmrc.Domain.Models.VAT
{
    public class HmrcVatLiability
    {
        [JsonProperty(PropertyName = "taxPeriod")]
        public TaxPeriod TaxPeriod { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "originalAmount")]
        public decimal OriginalAmount { get; set; }

        [JsonProperty(PropertyName = "outstandingAmount")]
        public decimal? OutstandingAmount { get; set; }

        [JsonProperty(PropertyName = "due")]
        public DateTime? Due { get; set; }
    }

    public class TaxPeriod
    {
        [JsonProperty(PropertyName = "from")]
        public DateTime From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public DateTime To { get; set; }
    }

}
