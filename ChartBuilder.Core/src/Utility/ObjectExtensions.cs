/*
 * Maps each public instance property declared on the object's runtime type, but not inherited
 * ones, to its ToString value, storing null values as "".
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ChartBuilder.Core.Utility
{
    public static class ObjectExtensions
    {
        public static Dictionary<string,string> ToPropertyValueDictionary(this object data)
        {
            return data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .ToDictionary(x => x.Name, x => x.GetValue(data)?.ToString() ?? "");
        }
    }
}
