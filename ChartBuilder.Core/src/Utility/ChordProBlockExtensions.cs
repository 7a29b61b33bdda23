/*
 * Makes an independent copy of a list of ChordPro blocks, so editing the copy leaves the source
 * list and its blocks untouched.
 */
using System.Collections.Generic;
using Chordinator.Core.Domain;

namespace ChartBuilder.Core.Utility
{
    public static class ChordProBlockExtensions
    {
        public static List<ChordProBlock> Copy(this List<ChordProBlock> blocks)
        {
            var copy = new List<ChordProBlock>();
            foreach (var block in blocks)
            {
                // Chord goes through Clone(), and MeasureNote is rebuilt from only OriginalText
                // and Padding. Null chords and notes stay null, while the enum values and the
                // lyric string are shared as they are.
                var blockCopy = new ChordProBlock
                {
                    Chord = block.Chord?.Clone(),
                    MeasureNote = block.MeasureNote == null
                        ? null
                        : new MeasureNote(block.MeasureNote.OriginalText)
                        {
                            Padding = block.MeasureNote.Padding
                        },
                    ChordType = block.ChordType,
                    LinkType = block.LinkType,
                    Lyric = block.Lyric
                };

                copy.Add(blockCopy);
            }

            return copy;
        }
    }
}
