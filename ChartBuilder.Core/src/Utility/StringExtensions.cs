using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// String helpers: joining a sequence, reading an embedded text resource, padding or cutting to
    /// a fixed width, and splitting a query string into a dictionary.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Turns a collection into a comma seperated list
        /// </summary>
        /// <param name="list">Generic Collection</param>
        public static string ToCommaSeparatedList<T>(this IEnumerable<T> list)
        {
            // Each element's ToString is joined with a comma and a space; an empty sequence gives
            // an empty string.
            return String.Join(", ", list.Select(o => o.ToString()).ToArray());
        }

        public static string GetStringFromFile(this string file)
        {
            App.Logger().Trace($"Get {file} as string");
            var assembly = System.Reflection.Assembly.Load(new AssemblyName("ChartBuilder.Core"));
            // The name gets the resource namespace as a prefix, so chart.txt looks up
            // ChartBuilder.Core.Resources.chart.txt; a missing resource is logged and returns
            // null.
            var stream = assembly.GetManifestResourceStream("ChartBuilder.Core.Resources." + file);

            if (stream == null)
            {
                App.Logger().Error($"Unable to load chart from app resource: {file}");
                return null;
            }

            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Example: with length 5, "abc" becomes "abc  ", "abcdefg" becomes "abcde", and null or
        /// empty becomes five spaces.
        /// </summary>
        public static string MakeFixedLength(this string instance, int length)
        {
            if (string.IsNullOrEmpty(instance))
            {
                return "".PadRight(length);
            }

            string Fixed;
            if (instance.Length > length)
            {
                Fixed = instance.Substring(0, length);
            }
            else
            {
                Fixed = instance.PadRight(length);
            }
            return Fixed;
        }

        /// <summary>
        /// Parses a query string into a dictionary of key value pairs
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ParseQueryString(this string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return new Dictionary<string, string>();
            }
            // Each match is a key with an optional =value, and the character class skips ?, = and
            // &. Example: "?a=1&b=x%20y&a=2&c" gives a=1, b=x y and c with an empty value; a
            // repeated key keeps only its first value.
            return Regex.Matches(query, "([^?=&]+)(=([^&]*))?")
                       .Cast<Match>()
                       .GroupBy(x => x.Groups[1].Value)
                       .ToDictionary(g => g.Key,
                                     g => HttpUtility.UrlDecode(g.First().Groups[3].Value));
        }
    }
}
