/*
 * Binds one VAT obligation from HMRC JSON: its period key, start, end and due dates, status text,
 * and a nullable received date that stays null when the JSON omits it.
 */
using System;
using Newtonsoft.Json;

namespace SolneTra.Hmrc.Domain.Models.VAT
{
    public class HmrcVatObligation
    {
        [JsonProperty(PropertyName = "periodKey")]
        public string PeriodKey { get; set; }

        [JsonProperty(PropertyName = "start")]
        public DateTime Start { get; set; }

        [JsonProperty(PropertyName = "end")]
        public DateTime End { get; set; }

        [JsonProperty(PropertyName = "due")]
        public DateTime Due { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "received")]
        public DateTime? Received { get; set; }
    }
}
