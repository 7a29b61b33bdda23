/*
 * Builds a URL query string from a dictionary of string keys and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.XForms.Extensions
{
    public static class DictionaryExtensions
    {
        public static string AsQueryString(this Dictionary<string, string> args)
        {
            string querystring = null;

            // A null or empty dictionary returns null, not "?"; otherwise the result is "?" plus
            // escaped key=value pairs joined by "&", so {"q":"a b","x":""} gives "?q=a%20b&x=".
            if (args?.Count > 0)
            {
                var queryItems = new List<string>();
                querystring = "?";

                foreach (var keyValuePair in args)
                {
                    // A null or empty value becomes nothing after "=", because it is not passed to
                    // the escaping call.
                    var value = string.IsNullOrEmpty(keyValuePair.Value) ? string.Empty : Uri.EscapeDataString(keyValuePair.Value);
                    var itemString = $"{Uri.EscapeDataString(keyValuePair.Key)}={value}";
                    queryItems.Add(itemString);
                }

                querystring += string.Join("&", queryItems);
            }

            return querystring;
        }
    }
}
