/*
 * Holds a ChordPro line's measured blocks and where it sits. The section that places the line sets
 * X and Y, and Height can only be set inside this class.
 */
using System.Collections.Generic;

using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Utility;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredLine : Chordinator.Core.Domain.ChordProLine
    {
        public FormsMeasuredLine()
        {
            MeasuredBlocks = new List<FormsMeasuredBlock>();
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float LyricYOffset { get; set; }
        public float Height { get; private set; }
        public List<FormsMeasuredBlock> MeasuredBlocks { get; set; }
    }
}
