/*
 * Copies a ChordProBlock's chord, chord type, link type and lyric into a new FormsMeasuredBlock;
 * its other members keep their defaults.
 */
using Chordinator.Core.Domain;
using ChartBuilder.XForms.Utility;

namespace ChartBuilder.XForms.Extensions
{
    public static class ChordProBlockExtensions
    {
        public static FormsMeasuredBlock ToFormsMeasuredBlock(this ChordProBlock block)
        {
            var formsBlock = new FormsMeasuredBlock()
            {
                Chord = block.Chord,
                ChordType = block.ChordType,
                LinkType = block.LinkType,
                Lyric = block.Lyric
            };

            return formsBlock;
        }
    }
}
