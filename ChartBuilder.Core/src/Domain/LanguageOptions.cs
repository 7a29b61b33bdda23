/*
 * Holds the language IDs offered to a user and the one selected, and fills in fallbacks when they
 * are missing.
 */
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class LanguageOptions
    {
        public LanguageOptions(List<int> availableLanguageIDs, int? selectedLanguageID)
        {
            if (availableLanguageIDs is null)
            {
                availableLanguageIDs = new List<int>();
            }

            // A null or empty list becomes 1–4; when an empty list is passed, the caller's own
            // list object is filled in and kept.
            if (availableLanguageIDs.Count == 0)
            {
                availableLanguageIDs.AddRange(new int[] { 1, 2, 3, 4 });
            }

            AvailableLanguageIDs = availableLanguageIDs;
            // A missing selection falls back to 1, whether or not 1 is in the list.
            SelectedLanguageID = selectedLanguageID ?? 1;
        }

        /// <summary>
        /// A new Lazy is created on each read, so every access builds a fresh instance rather than
        /// reusing one.
        /// </summary>
        public static LanguageOptions Default => new Lazy<LanguageOptions>(() => new LanguageOptions(null, null)).Value;

        public List<int> AvailableLanguageIDs { get; }
        public int SelectedLanguageID { get; }
    }
}
