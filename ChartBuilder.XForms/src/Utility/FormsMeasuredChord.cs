/*
 * Holds a chord's measured size along with its parts and their measured counterparts. The
 * constructor starts both lists empty, so callers can append to them without null checks.
 */
using ChartBuilder.Core.Utility;
using GalaSoft.MvvmLight.Ioc;
using System;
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

        /// <summary>
        /// Splits the chord into its parts for the chart's chord display and measures them side by
        /// side; a chord with any width gets the trailing space after it.
        /// </summary>
        public static FormsMeasuredChord FromChord(Chordinator.Core.Domain.Chord chord, float chordTrailingSpace)
        {
            if (chord == null)
                return new FormsMeasuredChord(null);

            var measuredChord = new FormsMeasuredChord(chord.OriginalText)
            {
                Root = chord.Root,
                Quality = chord.Quality,
                Extension = chord.Extension,
                Bass = chord.Bass,
                Padding = chord.Padding,
                IsValid = chord.IsValid
            };
            var chordSystem = FormsApp.ChartCustomizations?.ChordDisplay.Type.ToChordSystem() ?? ChordSystem.Chords;
            measuredChord.ChordParts = SimpleIoc.Default.GetInstance<ISuperscriptor>().GenerateChordParts(chord, chordSystem);

            foreach (var chordPart in measuredChord.ChordParts)
            {
                var measuredChordPart = FormsMeasuredChordPart.FromChordPart(chordPart);
                measuredChordPart.XOffset = measuredChord.Width;
                measuredChord.Width += measuredChordPart.Width;
                measuredChord.Height = Math.Max(measuredChord.Height, measuredChordPart.Height);
                measuredChord.MeasuredChordParts.Add(measuredChordPart);
            }

            if (measuredChord.Width > 0)
                measuredChord.Width += chordTrailingSpace;

            return measuredChord;
        }
    }
}
