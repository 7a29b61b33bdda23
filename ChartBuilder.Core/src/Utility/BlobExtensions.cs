/*
 * Turns values into JSON bytes and reads IBlob contents back into typed objects, using
 * Newtonsoft's streaming serializer. The two methods undo each other only when both sides use the
 * same serializer settings.
 */
using System.IO;
using ChartBuilder.Core.Interfaces;
using Newtonsoft.Json;

namespace ChartBuilder.Core.Utility
{
    public static class BlobExtensions
    {
        public static byte[] SerializeObject<T>(this T value)
        {
            var stream = new MemoryStream();

            using (var streamWriter = new StreamWriter(stream))
            using (var jsonWriter = new JsonTextWriter(streamWriter))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(jsonWriter, value);
                // Flushing before the writers are disposed pushes the buffered text into the
                // MemoryStream. ToArray still works after disposal has closed the stream.
                jsonWriter.Flush();
            }

            return stream.ToArray();
        }

        public static T DeserializeObject<T>(this IBlob blob, JsonSerializerSettings settings = null) where T : new()
        {
            // A null blob or an empty byte array gives default(T), which is null for reference
            // types, instead of an error.
            if (blob == null || blob.Value.Length == 0)
            {
                return default(T);
            }

            using (var streamReader = new StreamReader(new MemoryStream(blob.Value)))
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                var serializer = JsonSerializer.Create(settings);
                return serializer.Deserialize<T>(jsonReader);
            }
        }
    }
}
