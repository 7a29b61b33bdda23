/*
 * Lists chart content types and converts them to and from the DTO content type
 * WelroDexContentType.
 */
using ChartBuilder.Core.API.DTO;

namespace ChartBuilder.Core.Enum
{
    /// <summary>
    /// Defines all available chart content types
    /// </summary>
    public enum ChartContentType
    {
        DralalioChart,
        CloudChart,
        Pad,
        Click,
        Album,
        ChordPro,
        HalfStep,
        Lesson,
        Setlist,
        SheetMusic,
        Tab,
        Video
    }

    /// <summary>
    /// Extensions for ChartContentType
    /// </summary>
    public static class ChartContentTypeExtensions
    {
        /// <summary>
        /// Converts ChartContentType enum to DTO enum WelroDexContentType
        /// </summary>
        public static WelroDexContentType AsWelroDexContentType(this ChartContentType contentType)
        {
            // Only four types have a counterpart; the other eight, Album through Video, fall
            // through to the DTO enum's default value.
            switch (contentType)
            {
                case ChartContentType.DralalioChart: return WelroDexContentType.Chart;
                case ChartContentType.CloudChart: return WelroDexContentType.CloudUpload;
                case ChartContentType.Pad: return WelroDexContentType.Pad;
                case ChartContentType.Click: return WelroDexContentType.Click;
            }

            return default(WelroDexContentType); // default
        }

        /// <summary>
        /// Converts DTO enum WelroDexContentType to ChartContentType enum
        /// </summary>
        public static ChartContentType AsChartContentType(this WelroDexContentType contentType)
        {
            // Any value not listed, including Chart, maps to DralalioChart. The four mapped types
            // therefore round-trip, but the eight unmapped ones cannot come back as themselves,
            // since no case here returns them.
            switch (contentType)
            {
                case WelroDexContentType.CloudUpload: return ChartContentType.CloudChart;
                case WelroDexContentType.Pad: return ChartContentType.Pad;
                case WelroDexContentType.Click: return ChartContentType.Click;
            }

            return ChartContentType.DralalioChart;
        }
    }

}
