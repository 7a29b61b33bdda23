/*
 * Labels the kinds of chord part and the chord systems; the systems start at one, so the default
 * zero names none.
 */
namespace ChartBuilder.Core.Utility
{
    public enum ChordPartType
    {
        Quality,
        Extension
    }

    public enum ChordSystem
    {
        Chords = 1,
        Numbers = 2,
        Numerals = 3,
        DoReMi = 4
    }
}
