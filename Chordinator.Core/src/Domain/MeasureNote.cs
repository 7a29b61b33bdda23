/*
 * Declares the kinds used to label ChordPro blocks and coda rhythm notes. It also defines
 * MeasureNote, which keeps a measure note's source text and padding.
 */
namespace Chordinator.Core.Domain
{
    public enum ChordType
    {
        None,
        Leading,
        Trailing,
        Chord,
        Lyric,
        WrappedChord
    }

    public enum LinkType
    {
        None,
        Start,
        Linked,
        End,
        Snug,
        SnugWrappedChord,
        WrappedChord,
        WrappedChordSnug,
        BlockLinkedBothWays,
        BlockLinkedLeft,
        Extended,
        Hyphenated
    }

    /// <summary>
    /// Values are divisions of a whole note, which CodaMeasure uses as divisors. None is zero and
    /// must not reach that division.
    /// </summary>
    public enum RhythmNote
    {
        None = 0,
        Quarter = 4,
        Eighth = 8,
        Sixteenth = 16,
        EighthTriplet = 12,
        SixteenthTriplet = 24
    }

    public class MeasureNote
    {
        public string OriginalText { get; private set; } = "";
        public MeasureNote(string originalText)
        {
            OriginalText = originalText;
        }

        public string Padding { get; set; }
    }
}
