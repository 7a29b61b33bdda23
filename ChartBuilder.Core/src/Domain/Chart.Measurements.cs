/*
 * Derives every spacing and font-size value used to lay out a chart from one ChartFontSize choice.
 * The constructor looks up that size's scale factor once and multiplies each fixed base value by
 * it, storing the results in read-only properties, so an instance never changes after it is built.
 * For example, with a scale of 1.2 the lyric and chord font becomes 15 × 1.2 = 18 and the line
 * spacing becomes 18 × 1.2 = 21.6.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Domain
{
    public class ChartMeasurements
    {
        /// <summary>
        /// Only this base value is public; the others are reachable only through their scaled
        /// properties.
        /// </summary>
        public const float DEFAULT_LYRIC_AND_CHORD_FONT_SIZE = 15;
        const float DEFAULT_SUPERSCRIPT_FONT_SIZE = 12;
        /// <summary>
        /// The base offset is negative, so with any positive scale the scaled offset stays
        /// negative.
        /// </summary>
        const float DEFAULT_SUPERSCRIPT_Y_OFFSET = -4;
        const float DEFAULT_SECTION_TOP_PADDING = 21;
        const float DEFAULT_LINE_SPACING = 18;
        const float DEFAULT_MINIMUM_CHORD_HEIGHT = 16;

        const float DEFAULT_LYRIC_TRAILING_SPACE = 3;
        const float DEFAULT_CHORD_TRAILING_SPACE = 6;

        public ChartMeasurements(ChartFontSize fontSize)
        {
            FontSize = fontSize;

            // All eight scaled values below use this same factor, so they keep their proportions
            // to each other at every font size.
            var fontScale = Constants.ChartFontScales[fontSize];

            FontSizeValue = DEFAULT_LYRIC_AND_CHORD_FONT_SIZE * fontScale;
            SuperscriptSizeValue = DEFAULT_SUPERSCRIPT_FONT_SIZE * fontScale;
            SuperscriptYOffset = DEFAULT_SUPERSCRIPT_Y_OFFSET * fontScale;
            SectionTopPadding = DEFAULT_SECTION_TOP_PADDING * fontScale;
            LineSpacing = DEFAULT_LINE_SPACING * fontScale;
            MinimumChordHeight = DEFAULT_MINIMUM_CHORD_HEIGHT * fontScale;
            LyricTrailingSpace = DEFAULT_LYRIC_TRAILING_SPACE * fontScale;
            ChordTrailingSpace = DEFAULT_CHORD_TRAILING_SPACE * fontScale;
        }

        public ChartFontSize FontSize { get; }
        public float FontSizeValue { get; }
        public float SuperscriptSizeValue { get; }
        public float SuperscriptYOffset { get; }
        public float SectionTopPadding { get; }
        public float LineSpacing { get; }
        public float MinimumChordHeight { get; }
        public float LyricTrailingSpace { get; }
        public float ChordTrailingSpace { get; }
    }
}
