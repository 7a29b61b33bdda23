/*
 * Finds a key's ID by its exact, case-sensitive name and returns 0 for a null list, an empty name
 * or no match. Two keys sharing the name make SingleOrDefault throw.
 */
using System.Collections.Generic;
using System.Linq;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Utility
{
    public static class KeyListExtensions
    {
        public static int ResolveIdFromName(this List<Key> keys, string keyName)
        {
            var output = 0;
            if (!string.IsNullOrEmpty(keyName) && keys != null)
            {
                var key = keys.SingleOrDefault(k => k.Name == keyName);
                if (key != null)
                {
                    output = key.ID;
                }
            }

            return output;
        }
    }
}
