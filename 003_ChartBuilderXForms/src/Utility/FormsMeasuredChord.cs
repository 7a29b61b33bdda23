/*
 * Holds a chord's measured size along with its parts and their measured counterparts. The
 * constructor starts both lists empty, so callers can append to them without null checks.
 */
using ChartBuilder.Core.Utility;
using System.Collections.Generic;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredChord : Chordinator.Core.Domain.Chord
    {
        public FormsMeasuredChord(string originalText) : base(originalText)
        {
            ChordParts = new List<ChordPart>();
            MeasuredChordParts = new List<FormsMeasuredChordPart>();
        }

        public float Width { get; set; }
        public float Height { get; set; }
        public List<ChordPart> ChordParts { get; set; }
        public List<FormsMeasuredChordPart> MeasuredChordParts { get; set; }
    }
}
