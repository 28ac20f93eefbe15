/*
 * Wraps the service names so they serialize as a JSON object holding a single "serviceNames"
 * array.
 */
namespace SolneTra.Hmrc.Api.Model
{
    using System.Collections.Generic;
    using Newtonsoft.Json;


    internal class CreateTestUserContent
    {
        [JsonProperty(PropertyName = "serviceNames")]
        public IEnumerable<string> ServiceNames { get; set; }
    }
}
