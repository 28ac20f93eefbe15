/*
 * Binds one VAT payment from HMRC JSON: an amount and a nullable received date.
 */
using System;
using Newtonsoft.Json;

namespace SolneTra.Hmrc.Domain.Models.VAT
{
    public class HmrcVatPayment
    {
        [JsonProperty(PropertyName = "amount")]
        public decimal Amount{ get; set; }
        [JsonProperty(PropertyName = "received")]
        public DateTime? Received { get; set; }
    }
}
