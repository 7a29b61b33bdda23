/*
 * Provides JSON helpers built on Newtonsoft.Json: serialize with optional camel case and null
 * skipping, parse, merge, deep-copy by round trip, and flatten into path keys. Serializing,
 * parsing and flattening log failures and return an empty or null result, while MergeJson lets
 * parse errors propagate. Clone and CloneFrom run through ToJson and FromJson, so changing those
 * changes copying too.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ChartBuilder.Core.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ChartBuilder.Core.Utility
{

    public static class JsonExtensions
    {
        public static string ToJson<T>(this T typeToSerialize, bool camelCase = false, bool ignoreNullValues = false,
            Formatting formatting = Formatting.None) where T : class
        {
            var output = "";
            // Null input returns "" without logging, the same value a failed serialization
            // returns.
            if (typeToSerialize == null)
            {
                return output;
            }

            var camelCaseResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            };

            try
            {
                var serializerSettings = new JsonSerializerSettings();

                if (camelCase)
                {
                    serializerSettings.ContractResolver = camelCaseResolver;
                }

                serializerSettings.Formatting = formatting;
                serializerSettings.NullValueHandling = ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include;
                // The date converter is added on every call whatever the other options, so dates
                // are always written by it.
                serializerSettings.Converters.Add(new JsonDateTimeConverter());

                output = JsonConvert.SerializeObject(typeToSerialize, serializerSettings);
            }
            catch (Exception ex)
            {
                ChartBuilder.Core.App.Logger().Error(ex, "Error converting " + typeToSerialize.GetType().Name + " to json");
            }

            return output;
        }

        public static string MergeJson(this string json1, string json2)
        {
            var jsonObject1 = JObject.Parse(json1);
            // Values from json2 win on conflicting properties, and null values in json2 are
            // skipped. With MergeArrayHandling.Merge, arrays combine by index, so [1,2,3] merged
            // with [9] gives [9,2,3]. Invalid JSON, or JSON that is not an object, makes
            // JObject.Parse throw.
            var jsonObject2 = JObject.Parse(json2);

            // merge jsonObject2 into jsonObject1
            jsonObject1.Merge(jsonObject2, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Merge
            });

            return jsonObject1.ToString();
        }

        public static T FromJson<T>(this string json) where T : class
        {
            // Stays null when deserialization fails, and the full JSON text is logged, so callers
            // must check for null.
            T output = null;
            try
            {
                output = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                ChartBuilder.Core.App.Logger().Error(ex, string.Format("Could not deserialize {0} to {1} because of [{2}]", json, typeof(T), ex.Message));
            }

            return output;
        }

        public static T Clone<T>(this T instance) where T : class
        {
            // Deep-copies through ToJson with default options and then FromJson; members the
            // serializer skips are not copied, and a failed step gives null.
            return instance.ToJson().FromJson<T>();
        }

        public static T CloneFrom<TFrom, T>(this TFrom instance) where TFrom : class where T : class, TFrom
        {
            // Writes the object's runtime properties and reads them into the derived type T, so
            // properties that only T declares keep their default values.
            return instance.ToJson().FromJson<T>();
        }

        /// <summary>
        /// This class will take in any nested object and flatten all of the properties to a single dictionary property
        /// where the nesting becomes the key
        /// Ex: PersonObject {Profile{"name":"John Smith", "Address": {"City" : Austin}}}
        /// will become: 
        /// "PersonObject.Profile.name" : "John Smith"
        /// "PersonObject.Profile.Address.City" : "Austin"
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ToFlattenedDictionary(this string json)
        {
            Dictionary<string, string> output = null;
            // Null, empty or whitespace input returns null, as does any parse failure, never an
            // empty dictionary.
            if (string.IsNullOrWhiteSpace(json))
            {
                return output;
            }

            try
            {
                // Leaves are tokens with no children: every JValue, plus empty arrays and objects,
                // which come out as "[]" and "{}". Keys are JToken.Path, so
                // {"a":{"b":1.5,"c":[true]}} gives "a.b" = "1.5" and "a.c[0]" = "True".
                output = JObject.Parse(json)
                    .Descendants()
                    .Where(j => !j.Children().Any())
                    .Aggregate(new Dictionary<string, string>(), (props, jToken) =>
                    {
                        // Floats are written with the invariant culture, so 1.5 never becomes
                        // "1,5".
                        var value = jToken.Type == JTokenType.Float 
                            ? (jToken as JValue)?.ToString(CultureInfo.InvariantCulture) 
                            : jToken.ToString();
                        props.Add(jToken.Path, value);
                        return props;
                    });
            }
            catch (Exception ex)
            {
                ChartBuilder.Core.App.Logger().Error(ex, "Could not deserialize " + json + " to nested Dictionary because of [" + ex.Message + "]");
            }

            return output;
        }
    }
}
