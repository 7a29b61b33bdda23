/*
 * Converts a ChordProLine into a FormsMeasuredLine for the Forms layer, carrying over the
 * rhythm-only flag and the line number, and setting the blocks to the result of Copy().
 */
using Chordinator.Core.Domain;
using ChartBuilder.XForms.Utility;
using Xamarin.Forms;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Extensions
{
    public static class ChordProLineExtensions
    {
        public static FormsMeasuredLine ToFormsMeasuredLine(this ChordProLine line)
        {
            var l = new FormsMeasuredLine
            {
                IsRhythmOnly = line.IsRhythmOnly,
                LineNumber = line.LineNumber,
                Blocks = line.Blocks.Copy()
            };

            return l;
        }
    }
}
