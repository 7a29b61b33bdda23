/*
 * Declares how a chord is split into parts, using letter chords unless another system is given,
 * plus Include and Exclude calls that return the interface so they can be chained.
 */
using Chordinator.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.Utility
{
    // define the method signature for generating chord parts, with superscript option
    public interface ISuperscriptor
    {
        List<ChordPart> GenerateChordParts(Chord chord, ChordSystem chordSystem = ChordSystem.Chords);
        ISuperscriptor Include(string value, ChordPartType type);
        ISuperscriptor Exclude(string value, ChordPartType type);
    }
}
