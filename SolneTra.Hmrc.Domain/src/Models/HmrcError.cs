/*
 * One entry in an HMRC error body's list, bound from its code, message and path JSON fields.
 */
using Newtonsoft.Json;

namespace SolneTra.Hmrc.Domain.Models
{
    public class HmrcError
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }
    }
}
