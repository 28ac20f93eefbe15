/*
 * Maps the "obligations" JSON array; since the constructor creates an empty list, a body without
 * that field yields no obligations instead of null.
 */
namespace SolneTra.Hmrc.Api.Model
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Hmrc.Domain.Models.VAT;

    internal class VatObligationResponse
    {
        public VatObligationResponse()
        {
            Obligations = new List<HmrcVatObligation>();
        }

        [JsonProperty(PropertyName = "obligations")]
        public List<HmrcVatObligation> Obligations { get; set; }
    }
}
