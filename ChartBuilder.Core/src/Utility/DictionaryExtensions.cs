/*
 * Removes password, account, organization and token entries from a string dictionary in place,
 * matching keys regardless of case.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Utility
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Entries are stored lowercased and keys are lowercased before lookup, so "Password" and
        /// "TOKENKEY" are both removed.
        /// </summary>
        private static List<string> _sensitiveKeys = new List<string>()
        {
            "password".ToLowerInvariant(),
            "AccountUserNameKey".ToLowerInvariant(),
            "AccountFirstNameKey".ToLowerInvariant(),
            "AccountLastNameKey".ToLowerInvariant(),
            "AvailableOrganizationsKey".ToLowerInvariant(),
            "OrganizationKey".ToLowerInvariant(),
            "AccountAvatarUrlKey".ToLowerInvariant(),
            "TokenKey".ToLowerInvariant(),

        };
        
        public static void CleanSensitiveData(this Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }
            // The keys are copied first because removing from a Dictionary while enumerating its
            // Keys collection throws.
            var dictionaryKeys = new List<string>(dictionary.Keys);
            foreach (var key in dictionaryKeys)
            {
                if(_sensitiveKeys.Contains(key.ToLowerInvariant()))
                {
                    dictionary.Remove(key);
                }
            }
        }
    }
}
