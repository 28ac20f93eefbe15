/*
 * Models an HMRC error body whose code, message and errors list are read directly from the JSON;
 * Errors starts as an empty list when no value is supplied.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SolneTra.Hmrc.Domain.Interfaces;

namespace SolneTra.Hmrc.Domain.Models
{
    public class HmrcPostErrorResponse : IHmrcErrorResponse
    {
        public HmrcPostErrorResponse()
        {
            Errors = new List<HmrcError>();
        }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public IEnumerable<HmrcError> Errors { get; set; }
    }

}
