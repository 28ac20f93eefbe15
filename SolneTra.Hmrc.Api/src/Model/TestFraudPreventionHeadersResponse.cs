/*
 * Holds the result of a fraud prevention header check: a top-level code and message, plus lists of
 * errors and warnings, each with its own code, message and the header names it concerns.
 */
namespace SolneTra.Hmrc.Api.Model
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class TestFraudPreventionHeadersResponse
    {
        [JsonProperty(PropertyName = "specVersion")]
        public string SpecVersion { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Errors and Warnings stay null when the JSON omits them, since no constructor creates the
        /// lists.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public List<ItemDetails> Errors { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public List<ItemDetails> Warnings { get; set; }
    }

    public class ItemDetails
    {
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "headers")]
        public List<string> Headers { get; set; }
    }
}
