/*
 * Maps the "liabilities" JSON array; the constructor's empty list means a body lacking that field
 * gives an empty list, not null.
 */
using SolneTra.Hmrc.Domain.Models.VAT;
using System.Collections.Generic;

namespace SolneTra.Hmrc.Api.Model
{
    using Newtonsoft.Json;

    internal class VatLiabilitiesResponse
    {
        public VatLiabilitiesResponse()
        {
            Liabilities = new List<HmrcVatLiability>();
        }

        [JsonProperty(PropertyName = "liabilities")]
        public List<HmrcVatLiability> Liabilities { get; set; }

    }
}
