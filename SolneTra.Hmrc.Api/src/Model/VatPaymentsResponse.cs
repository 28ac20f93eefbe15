/*
 * Maps the "payments" JSON array, starting from an empty list so a body missing that field leaves
 * Payments empty, not null.
 */
using SolneTra.Hmrc.Domain.Models.VAT;
using System.Collections.Generic;

namespace SolneTra.Hmrc.Api.Model
{
    using Newtonsoft.Json;

    internal class VatPaymentsResponse
    {
        public VatPaymentsResponse()
        {
            Payments = new List<HmrcVatPayment>();
        }

        [JsonProperty(PropertyName = "payments")]
        public List<HmrcVatPayment> Payments { get; set; }

    }
}
