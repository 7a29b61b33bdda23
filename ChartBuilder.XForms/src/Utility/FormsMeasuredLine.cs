/*
 * Holds a ChordPro line's measured blocks and where it sits. The section that places the line sets
 * X and Y, and Height can only be set inside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.Views;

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

        /// <summary>
        /// Measures the line's blocks and places them left to right; a block that would pass the
        /// section's width starts a new measured line.
        /// </summary>
        public static List<FormsMeasuredLine> FromChordProLine(Chordinator.Core.Domain.ChordProLine line, ChartType chartType, ChartMeasurements chartMeasurements)
        {
            var maxWidth = FormsApp.SectionWidth - SectionView.LEFT_PADDING;
            var measuredLines = new List<FormsMeasuredLine>();
            FormsMeasuredLine measuredLine = null;
            float xOffset = 0;

            foreach (var block in line.Blocks)
            {
                var measuredBlock = FormsMeasuredBlock.FromChordProBlock(block, chartType, chartMeasurements.MinimumChordHeight, chartMeasurements.ChordTrailingSpace);
                if (measuredLine == null || (maxWidth > 0 && xOffset > 0 && xOffset + measuredBlock.Width > maxWidth))
                {
                    measuredLine = line.ToFormsMeasuredLine();
                    measuredLines.Add(measuredLine);
                    xOffset = 0;
                }

                measuredBlock.XOffset = xOffset;
                xOffset += measuredBlock.Width;
                measuredLine.MeasuredBlocks.Add(measuredBlock);
                measuredLine.Height = Math.Max(measuredLine.Height, measuredBlock.Height);
                measuredLine.LyricYOffset = Math.Max(measuredLine.LyricYOffset, measuredBlock.MeasuredLyric.YOffset);
            }

            return measuredLines.Count > 0 ? measuredLines : new List<FormsMeasuredLine> { line.ToFormsMeasuredLine() };
        }
    }
}
