/*
 * Ties an optional chord to the rhythm notes under it; the note list starts empty and cannot be
 * replaced.
 */
using System.Collections.Generic;

namespace Chordinator.Core.Domain
{
    public class CodaBlock
    {
        public CodaBlock()
        {
            RhythmNotes = new List<RhythmNote>();
        }

        public Chord Chord { get; set; }
        public List<RhythmNote> RhythmNotes { get; }
    }
}
