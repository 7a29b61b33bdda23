/*
 * Round-trips objects through a UTF-8 JSON string using the JsonConvert defaults;
 * DeserializeFromBytes reads the whole array and undoes SerializeToBytes.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace ChartBuilder.Core.Utility
{
    public static class ByteArrayExtensions
    {
        public static Byte[] SerializeToBytes(this Object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            return Encoding.UTF8.GetBytes(json);
        }

        public static T DeserializeFromBytes<T>(this Byte[] bytes)
        {
            var json = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
