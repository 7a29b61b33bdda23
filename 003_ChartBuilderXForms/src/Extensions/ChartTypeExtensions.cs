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
            return chartType == ChartType.Default || chartType == ChartType.SongSectionParts;
        }

        /// <summary>
        /// Returns true if the ChartType is - Default or Chords 
        /// </summary>
        public static bool IsChordType(this ChartType chartType)
        {
            return (chartType == ChartType.Default || chartType == ChartType.Chords);
        }
    }
}
