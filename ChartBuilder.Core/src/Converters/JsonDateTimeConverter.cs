/*
 * Reads and writes DateTime values as invariant-culture text, so stored dates format and parse the
 * same way under any device regional settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;
namespace ChartBuilder.Core.Converters
{
    public class JsonDateTimeConverter : DateTimeConverterBase
    {
        /// <summary>
        /// The raw token value is turned into invariant text first, so both string tokens and date
        /// tokens go through DateTime.Parse.
        /// </summary>
        public override object ReadJson(
            JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            DateTime.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteValue(((DateTime)value).ToString(CultureInfo.InvariantCulture));
    }
}
