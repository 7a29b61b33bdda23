/*
 * Builds a flat string map of chart customizations for analytics. It starts from the reflected
 * property values, adds a combined summary, then overwrites the four option types with their enum
 * member names.
 */
using System.Collections.Generic;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Utility
{
    public static class ChartCustomizationsExtensions
    {
        public static Dictionary<string, string> AsAnalyticsPropertyValueDictionary(
            this ChartCustomizations chartCustomizations)
        {
            var eventProperties = chartCustomizations.ToPropertyValueDictionary();

            var shortSummary = chartCustomizations.AsShortSummary();

            // Add throws if the reflected properties already hold this key, whereas the indexer
            // writes below overwrite any existing value.
            eventProperties.Add("AllChartCustomizations", shortSummary);

            // don't send the enum ordinal to analytics
            var chartType = chartCustomizations.ChartType.Type.ToString();
            // Replaces the reflected value, which is the option object's own ToString, with the
            // name of its Type enum member.
            eventProperties["ChartType"] = chartType;

            var chartLayout = chartCustomizations.ChartLayout.Type.ToString();
            eventProperties["ChartLayout"] = chartLayout;

            var chordDisplay = chartCustomizations.ChordDisplay.Type.ToString();
            eventProperties["ChordDisplay"] = chordDisplay;

            var songSectionType = chartCustomizations.SongSectionType.Type.ToString();
            eventProperties["SongSectionType"] = songSectionType;

            return eventProperties;
        }
    }
}
