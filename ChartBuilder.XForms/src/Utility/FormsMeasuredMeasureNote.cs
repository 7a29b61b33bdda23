/*
 * Measures a measure note as its text with the padding on both sides, drawn with the chord paint.
 * FromMeasuredNote accepts null and treats it as empty text and empty padding. DrawnText builds
 * the same padded string, so what is drawn matches the width that was measured.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredMeasureNote : Chordinator.Core.Domain.MeasureNote
    {
        private static readonly ISkiaPaintProvider _skiaPaintProvider = SimpleIoc.Default.GetInstance<ISkiaPaintProvider>();

        public FormsMeasuredMeasureNote(string originalText) : base(originalText)
        {
        }

        public float Width { get; set; }
        public float Height { get; set; }

        public string DrawnText => $"{Padding}{OriginalText}{Padding}";

        public static FormsMeasuredMeasureNote FromMeasuredNote(Chordinator.Core.Domain.MeasureNote measureNote)
        {
            string text = measureNote == null ? string.Empty : measureNote.OriginalText;
            string padding = measureNote == null ? string.Empty : measureNote.Padding;

            var measuredMeasureNote = new FormsMeasuredMeasureNote(text)
            {
                Padding = padding
            };

            // Empty text gives zero size even when the padding is not empty. Otherwise the width
            // covers both paddings, and the height is the chord paint's text size.
            if (!string.IsNullOrEmpty(text))
            {
                var measureText = padding + text + padding;
                measuredMeasureNote.Width = _skiaPaintProvider.ChordPaint.MeasureText(measureText);
                measuredMeasureNote.Height = _skiaPaintProvider.ChordPaint.TextSize;
            }
            else
            {
                measuredMeasureNote.Width = 0;
                measuredMeasureNote.Height = 0;
            }
            return measuredMeasureNote;
        }
    }
}
