/*
 * Read-only style settings: font family names for system and custom weights, and named colours for
 * text, backgrounds, gradients, shadows, validation and page indicators.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IAppSettings
    {
        
        /// <summary>
        /// System font names in regular, bold and medium weights, kept apart from the custom font
        /// names below.
        /// </summary>
        string SystemFontName { get; }
        string BoldSystemFontName { get; }
        string MediumSystemFontName { get; }
        
        string LightFontName { get; }
        string LightMediumFontName { get; }
        string MediumFontName { get; }
        string BoldFontName { get; }
        string ItalicFontName { get; }
        string ChartBuilderFontName { get; }
        string SemiBoldFontName { get; }
        Color GrayColor { get; }
        Color Gray04Color { get; }
        Color Gray06Color { get; }
        Color DarkColor { get; }
        Color PurpleyColor { get; }
        Color DeepPurpleyColor { get; }
        Color DarkPurpleyColor { get; }
        Color PurpleyShadowColor { get; }
        Color LightColor { get; }
        /// <summary>
        /// BeginGradientColor and EndGradientColor are given as a pair, one for each end of the
        /// gradient.
        /// </summary>
        Color BeginGradientColor { get; }
        Color EndGradientColor { get; }
        Color PaleGrayColor { get; }
        Color FirstLaunchAlphaBackground { get; }
        Color SetlistEditMenuAlphaBackground { get; }
        Color ValidationColor { get; }
        Color CurrentPageIndicatorColor { get; }
        Color PageIndicatorColor { get; }
        Color BlueColor { get; }
        Color RedColor { get; }
    }
}
