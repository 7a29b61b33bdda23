/*
 * Describes the part of a measured section drawn on one page: which lines to show, where drawing
 * starts, and whether this part holds the section's top or bottom. FromFormsMeasuredSection copies
 * the section but shares the original's MeasuredLines list instead of copying it. It also carries
 * over the highlight and looping flags.
 */
using System;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Utility
{
    public class FormsPartialMeasuredSection : FormsMeasuredSection
    {
        public bool IsTopOfSection { get; set; }

        public bool IsBottomOfSection { get; set; }

        public int FirstLineToDisplay { get; set; }

        public int LinesToDisplay { get; set; }

        public float StartY { get; set; }

        public static FormsPartialMeasuredSection FromFormsMeasuredSection(FormsMeasuredSection section, float height, float yOffset, int firstLineToDisplay, int linesToDisplay)
        {
            var copietedSection = section.CopyTo<FormsPartialMeasuredSection>();

            copietedSection.IsTopOfSection = firstLineToDisplay == 0;
            copietedSection.IsBottomOfSection = section.MeasuredLines.Count == firstLineToDisplay + linesToDisplay;
            copietedSection.MeasuredLines = section.MeasuredLines;
            // Only parts after the first use yOffset. The top part always starts at 0.
            copietedSection.StartY = !copietedSection.IsTopOfSection ? yOffset : 0;

            copietedSection.Height = height;
            copietedSection.FirstLineToDisplay = firstLineToDisplay;
            copietedSection.LinesToDisplay = linesToDisplay;
            copietedSection.IsHighlighted = section.IsHighlighted;
            copietedSection.IsLooping = section.IsLooping;

            return copietedSection;
        }
    }
}
