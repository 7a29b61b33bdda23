/*
 * Turns a ChordPro block into a measured layout block for a given chart type. FromChordProBlock
 * measures only the parts that chart type shows. It then derives the block's width, its height,
 * the lyric's vertical offset and an optional dash between linked syllables. Width, Height and the
 * dash values have private setters, so only this class assigns them, and here only
 * FromChordProBlock does.
 */
using Chordinator.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredBlock : ChordProBlock
    {
        public float Width { get; private set; }

        public float Height { get; private set; }

        public float XOffset { get; set; }

        public FormsMeasuredMeasureNote MeasuredMeasureNote { get; set; }

        public FormsMeasuredChord MeasuredChord { get; set; }

        public FormsMeasuredLyric MeasuredLyric { get; set; }

        public bool LyricHasTrailingSpace => Lyric?.EndsWith(" ", StringComparison.Ordinal) ?? false;

        /// <summary>
        /// This reads MeasuredChord.Text directly, so it needs MeasuredChord to be set;
        /// FromChordProBlock always assigns one.
        /// </summary>
        public bool HasChord => !string.IsNullOrWhiteSpace(MeasuredChord.Text);

        public bool HasLyric => !string.IsNullOrEmpty(MeasuredLyric.Lyric);

        public bool HasDash { get; private set; }

        public float DashWidth { get; private set; }

        public float DashXOffset { get; private set; }

        public static FormsMeasuredBlock FromChordProBlock(ChordProBlock block,
            ChartType chartType,
            float minimumChordHeight,
            float chordTrailingSpace)
        {
            // Starts from the block's own conversion; the measured parts are assigned below.
            var convertedBlock = block.ToFormsMeasuredBlock();

            // Chords and measure notes are measured only for Chart and OneLineChord; other chart
            // types get instances built from null.
            if (chartType == ChartType.ChordsOverLyrics || chartType == ChartType.ChordsOnly)
            {
                convertedBlock.MeasuredChord = FormsMeasuredChord.FromChord(block.Chord,
                    chordTrailingSpace);

                convertedBlock.MeasuredMeasureNote = FormsMeasuredMeasureNote.FromMeasuredNote(
                    block.MeasureNote);
            }
            else
            {
                convertedBlock.MeasuredChord = new FormsMeasuredChord(null);
                convertedBlock.MeasuredMeasureNote = new FormsMeasuredMeasureNote(null);
            }

            // Lyrics are measured only for Chart and Lyric; OneLineChord gets an empty lyric
            // object.
            if (chartType == ChartType.ChordsOverLyrics || chartType == ChartType.LyricsOnly)
            {
                convertedBlock.MeasuredLyric = FormsMeasuredLyric.FromLyric(block.Lyric, chartType, block.LinkType);
            }
            else
            {
                convertedBlock.MeasuredLyric = new FormsMeasuredLyric();
            }

            // Chord and measure note sit side by side above the lyric. For example, chord 30 plus
            // note 10 against lyric 50 gives a width of 50.
            convertedBlock.Width = Math.Max(convertedBlock.MeasuredChord.Width + convertedBlock.MeasuredMeasureNote.Width,
                                            convertedBlock.MeasuredLyric.Width);

            // The lyric stacks under the tallest of chord, note and, in Chart charts, the chord
            // padding used for its offset below. For example, lyric 20, chord 15 and note 12 give
            // a height of 35 when the padding is at most 15.
            convertedBlock.Height = convertedBlock.MeasuredLyric.Height +
                                    Math.Max(chartType == ChartType.ChordsOverLyrics ? minimumChordHeight : 0f,
                                        Math.Max(convertedBlock.MeasuredChord.Height, convertedBlock.MeasuredMeasureNote.Height));

            // Lyric charts reserve no chord row. Other types push the lyric down at least
            // minimumChordHeight, even when the chord is empty.
            var chordPadding = chartType == ChartType.LyricsOnly ? 0 : minimumChordHeight;

            convertedBlock.MeasuredLyric.YOffset = new[]
            {
                convertedBlock.MeasuredChord.Height,
                chordPadding,
                convertedBlock.MeasuredMeasureNote.Height
            }.Max();

            // Positive when chord plus note is wider than the lyric. For example, 30 + 10 − 25
            // gives 15.
            var remainingSpace = convertedBlock.MeasuredMeasureNote.Width +
                                 convertedBlock.MeasuredChord.Width -
                                 convertedBlock.MeasuredLyric.Width;

            // A dash is added only for hyphenated or extended links, only in Chart or Lyric, and
            // only when there is a gap after the lyric.
            if ((convertedBlock.LinkType == LinkType.Hyphenated || convertedBlock.LinkType == LinkType.Extended)
                && remainingSpace > 0f
                && (chartType == ChartType.LyricsOnly || chartType == ChartType.ChordsOverLyrics))
            {
                convertedBlock.HasDash = true;
                convertedBlock.DashWidth = 4f;
                // Centres the start of the dash in the gap. For example, lyric 25 and gap 15 give
                // an offset of 25 + 7.5 = 32.5, with the dash width fixed at 4.
                convertedBlock.DashXOffset = convertedBlock.MeasuredLyric.Width + (remainingSpace / 2f);
            }

            return convertedBlock;
        }
    }
}
