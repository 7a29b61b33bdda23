/*
 * Exposes six read-only SkiaSharp paints: chord, symbol, their superscript forms, lyric and
 * fallback.
 */
using ChartBuilder.Core.Utility;
using SkiaSharp;

namespace ChartBuilder.XForms.Services
{
    public interface ISkiaPaintProvider
    {
        SKPaint ChordPaint { get; }
        SKPaint SymbolPaint { get; }
        SKPaint SuperscriptChordPaint { get; }
        SKPaint SuperscriptSymbolPaint { get; }
        SKPaint LyricPaint { get; }
        SKPaint FallbackPaint { get; }
}
}
