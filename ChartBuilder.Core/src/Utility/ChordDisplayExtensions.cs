/*
 * Maps each chord display choice to the chord system used to render chords.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Utility
{
    public static class ChordDisplayExtensions
    {
        public static ChordSystem ToChordSystem(this ChordDisplay chordDisplay)
        {
            // Chords is the result both for Alphabet itself and for any display value the switch
            // does not list.
            var chordSystem = ChordSystem.Chords;

            switch (chordDisplay)
            {
                case ChordDisplay.Numerals:
                    chordSystem = ChordSystem.Numerals;
                    break;
                case ChordDisplay.Numbers:
                    chordSystem = ChordSystem.Numbers;
                    break;
                case ChordDisplay.DoReMi:
                    chordSystem = ChordSystem.DoReMi;
                    break;
            }

            return chordSystem;
        }
    }
}
