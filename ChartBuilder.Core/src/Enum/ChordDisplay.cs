/*
 * How chords are written: chord names, numerals, numbers or do-re-mi syllables.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChordDisplay
    {
        Chords,
        Numerals,
        Numbers,
        DoReMi
    }
}
