/*
 * Relaxed makes ChordProParser sanitize input and ParseChord keep invalid chords.
 */
namespace Chordinator.Parsing
{
    public enum ParserMode
    {
        Relaxed,
        Strict
    }
}
