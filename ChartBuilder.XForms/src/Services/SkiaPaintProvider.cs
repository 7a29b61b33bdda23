/*
 * Builds SkiaSharp text paints for chart drawing from four typefaces loaded once at construction
 * and shared by every paint. Each property read calls ResolvePaint, which creates a fresh SKPaint
 * from the current chart measurements and app theme. A change in font size or theme therefore
 * shows up on the next read without rebuilding the provider.
 */
using ChartBuilder.Core.Enum;
using SkiaSharp;

namespace ChartBuilder.XForms.Services
{
    public class SkiaPaintProvider : ISkiaPaintProvider
    {
        private SKTypeface _chordFont;
        private SKTypeface _lyricFont;
        private SKTypeface _symbolFont;
        private SKTypeface _fallbackFont;

        public SkiaPaintProvider(ISkiaFontHelperService skiaFontHelperService)
        {
            _chordFont = skiaFontHelperService.GetSkiaTypefaceFromAssetFont("Lato-Bold.ttf");
            _lyricFont = skiaFontHelperService.GetSkiaTypefaceFromAssetFont("Lato-Regular.ttf");
            _symbolFont = skiaFontHelperService.GetSkiaTypefaceFromAssetFont("chartbuilder.ttf");
            _fallbackFont = skiaFontHelperService.GetSkiaTypefaceFromAssetFont("GoNotoKurrent-Regular.ttf");
        }

        public SKPaint ChordPaint
        {
            get => ResolvePaint(_chordFont);
        }

        public SKPaint SymbolPaint
        {
            get => ResolvePaint(_symbolFont);
        }

        /// <summary>
        /// Superscript variants reuse the chord and symbol typefaces but take the superscript size
        /// instead of the normal font size.
        /// </summary>
        public SKPaint SuperscriptChordPaint
        {
            get => ResolvePaint(_chordFont, true);
        }

        public SKPaint SuperscriptSymbolPaint
        {
            get => ResolvePaint(_symbolFont, true);
        }

        public SKPaint LyricPaint
        {
            get => ResolvePaint(_lyricFont);
        }

        public SKPaint FallbackPaint
        {
            get => ResolvePaint(_fallbackFont);
        }

        private SKPaint ResolvePaint(SKTypeface font, bool isSuperscript = false)
        {
            var chartMeasurements = FormsApp.ChartCustomizations.GetChartMeasurements();
            // Dark theme draws white text; every other theme value gets black.
            var textColor = FormsApp.CurrentTheme == ApplicationTheme.Dark ? SKColors.White : SKColors.Black;
            var fontSize = isSuperscript ? chartMeasurements.SuperscriptSizeValue : chartMeasurements.FontSizeValue;
            // A new paint is allocated on every call and nothing keeps it here, so each read
            // yields a separate object for the caller to hold.
            return new SKPaint
            {
                TextSize = fontSize,
                Color = textColor,
                Typeface = font,
                IsAntialias = true
            };
        }
    }
}
