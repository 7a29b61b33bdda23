/*
 * Builds a measure from rhythm symbols given in playing order. AddNote turns each symbol into a
 * RhythmNote and starts a new beat when the current one would pass one quarter note. It then files
 * the note under a new chord block or under the previous chord's block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Chordinator.Core.Domain
{
    public class CodaMeasure
    {
        /// <summary>
        /// A note counts as this value over its enum value in beats: a quarter is 1 and an eighth
        /// is 0.5.
        /// </summary>
        private RhythmNote _baseNote = RhythmNote.Quarter;

        public CodaMeasure()
        {
            Beats = new List<CodaBeat>();
        }

        public List<CodaBeat> Beats { get; }

        public void AddNote(int position, string note, Chord chord = null, bool isTriplet = false)
        {
            RhythmNote noteAdded = ParseNote(note, isTriplet, position);
            // A third eighth would make 0.5+0.5+0.5 = 1.5 and so opens a new beat. Testing for
            // None first keeps its zero value out of the division in GetBeatLength.
            if (Beats.Count == 0)
            {
                var beat = new CodaBeat();
                Beats.Add(beat);
            }
            else if (noteAdded != RhythmNote.None && GetBeatLength(noteAdded) > 1)
            {
                var beat = new CodaBeat();
                Beats.Add(beat);
            }

            CodaBeat currentBeat = Beats[Beats.Count - 1];
            // A chord, an empty beat or a chordless last block starts a new block. Otherwise the
            // note joins the previous chord's block.
            if (chord != null || currentBeat.Blocks.Count == 0 || currentBeat.Blocks.Last().Chord == null)
            {
                var block = new CodaBlock
                {
                    Chord = chord
                };
                if (noteAdded != RhythmNote.None)
                {
                    block.RhythmNotes.Add(noteAdded);
                }
                currentBeat.Blocks.Add(block);
            }
            else
            {
                if (noteAdded != RhythmNote.None)
                {
                    currentBeat.Blocks.Last().RhythmNotes.Add(noteAdded);
                }
            }
        }

        /// <summary>
        /// Each value is truncated to hundredths, so three eighth triplets sum to 0.33×3 = 0.99 and
        /// stay in one beat.
        /// </summary>
        private decimal GetBeatLength(RhythmNote noteAdded)
        {
            return (Beats[Beats.Count - 1].Blocks
                .SelectMany(b => b.RhythmNotes)
                .Sum(n => decimal.Truncate((int)_baseNote / (decimal)(int)n * 100))
                + decimal.Truncate((int)_baseNote / (decimal)(int)noteAdded * 100))
                / 100;
        }

        private RhythmNote ParseNote(string note, bool isTriplet, int position)
        {
            // A "/" is never valid as a triplet. Null or empty input yields None.
            if (note == "/" & isTriplet)
            {
                throw new UnexpectedCharacterException(note.ToCharArray()[0], position);
            }
            if (string.IsNullOrEmpty(note))
            {
                return RhythmNote.None;
            }
            switch (note)
            {
                case "/":
                case @"\":
                    return RhythmNote.Quarter;
                case "^" when !isTriplet:
                    return RhythmNote.Eighth;
                case "^" when isTriplet:
                    return RhythmNote.EighthTriplet;
                case "~" when !isTriplet:
                    return RhythmNote.Sixteenth;
                case "~" when isTriplet:
                    return RhythmNote.SixteenthTriplet;
                default:
                    throw new ArgumentException("Invalid note: " + note, nameof(note));
            }
        }
    }
}
