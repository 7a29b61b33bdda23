using System;
using System.Collections.Generic;
using System.Linq;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// Filters a key list down to its natural keys and sorts keys by letter in C, D, E, F, G, A, B
    /// order.
    /// </summary>
    public static class TransposerHelper
    {
        static readonly List<string> _preferredOrder = new List<string>() { "C", "D", "E", "F", "G", "A", "B" };

        public static List<Key> AsNaturals(this List<Key> keys, string initialKey)
        {
            var naturalKeys = new List<Key>();
            try
            {
                // Stripping # and b and then joining on the exact name keeps only keys whose name
                // had neither sign. Example: keys C, C#, Db, Am and A#m with initial key Am leave
                // Am; with initial key G they leave C.
                var rawKeysList = keys.Select(k => k.Name.Replace("#", "").Replace("b", "")).Distinct().ToList();
                if (initialKey != null && initialKey.Contains("m"))
                {
                    var minorRawKeysList = rawKeysList.Where(k => k.Contains("m"));
                    naturalKeys.AddRange(keys.Join(minorRawKeysList, k => k.Name, m => m, (k, m) => k).ToList());
                }
                else
                {
                    var majorRawKeysList = rawKeysList.Where(k => !k.Contains("m"));
                    naturalKeys.AddRange(keys.Join(majorRawKeysList, k => k.Name, m => m, (k, m) => k).ToList());
                }

                //want to return the natural keys in C, D, E, F, G, A, B order
                naturalKeys = naturalKeys.Distinct().ToPreferredOrder().ToList();
            }
            catch(Exception e)
            {
                // On an exception the list built so far is returned instead of throwing.
                App.Logger().Error(e, $"Error finding naturals for initial key {initialKey} from {keys?.Count} keys");
            }
            return naturalKeys;
        }

        public static IEnumerable<string> ToPreferredOrder(this IEnumerable<string> keys)
        {
            return keys.OrderBy(FindKeyIndex);
        }

        public static IEnumerable<Key> ToPreferredOrder(this IEnumerable<Key> keys)
        {
            return keys.OrderBy(k => FindKeyIndex(k.Name));
        }

        /// <summary>
        /// Only the first character counts, so F# and Fm both map to index 3. Letters outside the
        /// list get int.MaxValue and sort last, and OrderBy keeps input order among equal indexes.
        /// </summary>
        private static int FindKeyIndex(string key)
        {
            //get only first letter since some keys can have #s or bs in them
            string keyLetter = key.Substring(0, 1);
            var index = _preferredOrder.IndexOf(keyLetter);
            if(index != -1)
            {
                return index;
            }
            else
            {
                return int.MaxValue;
            }
        }
    }
}
