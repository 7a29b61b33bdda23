/*
 * Supplies the fixed colour palette of the IAppSettings contract and leaves font names to derived
 * classes. Each colour is an expression-bodied getter, so every read builds a new Color from the
 * listed component values, and none depends on instance state. The font-name properties are
 * abstract, so a concrete subclass must supply all ten before it can be created.
 */
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Utility
{
    public abstract class AppSettingsBase : IAppSettings
    {
        public Color DarkColor => new Color(40, 40, 40);
        public Color PurpleyColor => new Color(108, 94, 235);
        public Color DarkPurpleyColor => new Color(73, 63, 160);
        public Color DeepPurpleyColor => new Color(42, 40, 92, 0.65f);
        public Color PurpleyShadowColor => new Color(103, 100, 219, 0.65f);
        public Color LightColor => new Color(162, 160, 167);
        public Color BeginGradientColor => new Color(119, 94, 232);
        public Color EndGradientColor => new Color(93, 108, 231);
        public Color GrayColor => new Color(119, 119, 119);
        public Color Gray04Color => new Color(145, 145, 145);
        public Color Gray06Color => new Color(28, 28, 28);
        public Color PaleGrayColor => new Color(230, 229, 234);
        public Color FirstLaunchAlphaBackground => new Color(29, 28, 46, 0.75f);
        public Color ValidationColor => new Color(255, 45, 85);
        public Color CurrentPageIndicatorColor => new Color(221, 221, 221);
        /// <summary>
        /// Same first three components as CurrentPageIndicatorColor; the two differ only by the
        /// fourth component, 0.4 here.
        /// </summary>
        public Color PageIndicatorColor => new Color(221, 221, 221, 0.4f);
        public Color SetlistEditMenuAlphaBackground => new Color(33, 33, 39, 0.85f);
        public Color BlueColor => new Color(67, 177, 230);
        public Color RedColor => new Color(234, 68, 68);
        public abstract string SystemFontName { get; }
        public abstract string BoldSystemFontName { get; }
        public abstract string MediumSystemFontName { get; }
        public abstract string LightFontName { get; }
        public abstract string LightMediumFontName { get; }
        public abstract string MediumFontName { get; }
        public abstract string BoldFontName { get; }
        public abstract string ItalicFontName { get; }
        public abstract string ChartBuilderFontName { get; }
        public abstract string SemiBoldFontName { get; }
    }

}
