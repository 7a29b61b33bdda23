using ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.Extensions
{
    public static class ChartTypeExtensions
    {
        /// <summary>
        /// Returns true if the ChartType is - Default or SongSectionParts
        /// </summary>
        public static bool IsLyricType(this ChartType chartType)
        {
            return chartType == ChartType.ChordsOverLyrics || chartType == ChartType.LyricsOnly;
        }

        /// <summary>
        /// Returns true if the ChartType is - Default or Chords 
        /// </summary>
        public static bool IsChordType(this ChartType chartType)
        {
            return (chartType == ChartType.ChordsOverLyrics || chartType == ChartType.ChordsOnly);
        }
    }
}
