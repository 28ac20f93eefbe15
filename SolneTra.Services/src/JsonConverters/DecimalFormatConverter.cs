using Newtonsoft.Json;
using System;

namespace SolneTra.Services.JsonConverters
{
    /// <summary>
    /// Writes decimals as JSON numbers fixed to two places, e.g. 12.5 becomes 12.50; reading is not
    /// supported.
    /// </summary>
    internal class DecimalFormatConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The invariant culture formats the number, whatever the machine's settings.
            writer.WriteRawValue(((decimal)value).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
        }
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(decimal));
        }

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
