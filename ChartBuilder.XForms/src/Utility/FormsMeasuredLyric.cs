/*
 * Measures a lyric's width and height for drawing. It uses the regular lyric paint unless that
 * paint lacks a glyph for some character; in that case it uses the fallback paint and sets
 * UseFallbackFont so the drawing code can match. For all-lyrics charts the spacing around the
 * lyric is evened out first. How it is evened out depends on whether the lyric already ends in a
 * space and how its block is linked.
 */
using ChartBuilder.Core.Enum;
using Chordinator.Core.Domain;
using Xamarin.Forms;
using PropertyChanged;
using SkiaSharp;
using System;
using System.Linq;
using ChartBuilder.XForms.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredLyric
    {
        private static readonly ISkiaPaintProvider _skiaPaintProvider = SimpleIoc.Default.GetInstance<ISkiaPaintProvider>();
      
        public float Width { get; set; }
        public float Height { get; set; }
        public float YOffset { get; set; }
        public string Lyric { get; set; }
        public bool UseFallbackFont { get; private set; }

        public static FormsMeasuredLyric FromLyric(string lyric, ChartType chartType, LinkType blockLinkType)
        {
            var measuredLyric = new FormsMeasuredLyric();

            // If the lyric ends in a space or its block links left or both ways, only leading
            // whitespace is trimmed. Otherwise " love" becomes "love ", trimmed and given one
            // trailing space.
            if (chartType == ChartType.LyricsOnly && !string.IsNullOrEmpty(lyric))
            {
                var splitLyric = (lyric.EndsWith(" ", StringComparison.Ordinal) || blockLinkType == LinkType.BlockLinkedLeft || blockLinkType == LinkType.BlockLinkedBothWays) ? lyric.TrimStart() : lyric.Trim() + " ";
                lyric = splitLyric;
            }

            if (!string.IsNullOrEmpty(lyric))
            {
                // Measure with Regular font.  If we get any unknown glyces, catch it and measure with Emoji font.
                var glyphs = _skiaPaintProvider.LyricPaint.GetGlyphs(lyric);
                // Glyph ID 0 is the font's missing glyph, so a single unsupported character
                // switches the whole lyric to the fallback paint.
                if (glyphs.Any(g => g == 0))
                {
                    // unknown glyphs.  Measure with Emoji font
                    measuredLyric.UseFallbackFont = true;
                    measuredLyric.Width = _skiaPaintProvider.FallbackPaint.MeasureText(lyric);
                    measuredLyric.Height = _skiaPaintProvider.FallbackPaint.TextSize;
                }
                else
                {
                    // no unknown glyphs.  Measure with regular font
                    measuredLyric.Width = _skiaPaintProvider.LyricPaint.MeasureText(lyric);
                    measuredLyric.Height = _skiaPaintProvider.LyricPaint.TextSize;
                }
            }
            else
            {
                // A null or empty lyric gets zero size, and Lyric keeps that value as given.
                measuredLyric.Width = 0;
                measuredLyric.Height = 0;
            }

            measuredLyric.Lyric = lyric;

            return measuredLyric;
        }
    }
}
