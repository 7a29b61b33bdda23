using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;
namespace ChartBuilder.Core.Converters
{
    public class JsonDateTimeConverter : DateTimeConverterBase
    {
        public override object ReadJson(
            JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            DateTime.Parse(reader.Value.ToString());

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteValue(((DateTime)value).ToString(CultureInfo.InvariantCulture));
    }
}
