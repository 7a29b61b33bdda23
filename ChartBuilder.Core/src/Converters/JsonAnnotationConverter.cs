/*
 * Lets Json.NET read the abstract Annotation type by loading each JSON object and picking a
 * concrete subclass from its DrawingTool value. Writing uses the serializer's normal output.
 */
using ChartBuilder.Core.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ChartBuilder.Core.Converters
{
    public class JsonAnnotationConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(Annotation);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);

            // A DrawingTool of 3 gives a TextAnnotation and any other number gives a
            // DrawingAnnotation. The key must be present for the value to be read.
            if (item["DrawingTool"].Value<int>() == 3)
            {
                // The concrete types are not Annotation itself, so CanConvert rejects them and
                // ToObject does not re-enter this converter.
                return item.ToObject<TextAnnotation>(serializer);
            }
            else
            {
                return item.ToObject<DrawingAnnotation>(serializer);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            serializer.Serialize(writer, value);
    }
}
