/*
 * Turns a ChordPro line into a visible error marker that carries the malformed source text as its
 * lyric.
 */
using Chordinator.Core.Domain;

namespace ChartBuilder.Core.Utility
{
    public static class ChordProLineExtensions
    {
        public static ChordProLine AsMalformedChordProErrorLine(this ChordProLine chordProLine, string malformedChordPro)
        {
            // mark as error line
            chordProLine.Blocks = new System.Collections.Generic.List<ChordProBlock>
            {
                new ChordProBlock
                {
                    Chord = new Chord("ERR"){Root ="ERR"},
                    Lyric = malformedChordPro
                }
            };
            // The instance is changed in place and also returned, so any earlier blocks and line
            // number are lost.
            chordProLine.LineNumber = 1;

            return chordProLine;
        }
    }
}
