/*
 * Measures a section's lines into vertical positions and a total height, splits the section into
 * page-sized pieces, and tracks whether it is highlighted or looping. FromSection copies the
 * section and chooses which lines to measure. It stacks each measured line below the last with
 * LineSpacing between them, then removes the spacing after the final line. Sections whose lines
 * are hidden get zero height or, in MD-only charts, room for their MD notes.
 * CalculatePartialSectionMeasurements later walks the same MeasuredLines and Heights to split the
 * section across pages. UpdateHighlightedSection can change the flags after measuring, and
 * OutlineColor follows IsHighlighted.
 */
using System;

using System.Collections.Generic;

using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Services;
using GalaSoft.MvvmLight.Ioc;
using PropertyChanged;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredSection : ThemedSection
    {
        private static readonly ISkiaPaintProvider _skiaPaintProvider = SimpleIoc.Default.GetInstance<ISkiaPaintProvider>();

        public FormsMeasuredSection()
        {
            MeasuredLines = new List<FormsMeasuredLine>();
        }

        public float Height { get; set; }
        public List<FormsMeasuredLine> MeasuredLines { get; protected set; }
        public bool IsHighlighted { get; set; }
        public bool IsLooping { get; set; }

        /// <summary>
        /// Turns the resource color's 0 to 1 channels into an "R, G, B" string of 0 to 255 values.
        /// The cast truncates, so 0.5 gives 127.
        /// </summary>
        string ResolveSectionOutlineColor()
        {
            var outlineColor = ColorUtility.GetFromResource("SectionOutlineColor");
            var result = $"{(int)(255 * outlineColor.R)}, {(int)(255 * outlineColor.G)}, {(int)(255 * outlineColor.B)}";
            return result;
        }

        public string OutlineColor
        {
            get
            {
                return IsHighlighted ? ThemedCircleColor : ResolveSectionOutlineColor();
            }
        }

        /// <summary>
        /// Adds lines to the current piece while the page's used height, the piece so far and the
        /// next line stay strictly below maxHeight. When a line does not fit, the piece is closed
        /// and a new piece starts with that line.
        /// </summary>
        public IEnumerable<PartialSectionMeasurements> CalculatePartialSectionMeasurements(double currentHeight, double maxHeight, int sectionTopPadding, ChartMeasurements chartMeasurements)
        {
            var subPartSections = new List<PartialSectionMeasurements>();
            // currentHeight is the space already used on the current page. It is reset to 0 after
            // the first break, so later pieces are measured against an empty page.
            var currentSectionHeight = currentHeight;
            float subPartSectionHeight = sectionTopPadding;
            int subpartSectionLinesToDisplay = 0;

            foreach (var measuredLine in MeasuredLines)
            {
                var measuredLineHeight = measuredLine.Height + chartMeasurements.LineSpacing;
                if (currentSectionHeight + subPartSectionHeight + measuredLineHeight < maxHeight)
                {
                    subPartSectionHeight = subPartSectionHeight + measuredLineHeight;
                    subpartSectionLinesToDisplay++;
                }
                else
                {
                    var partialSectionMeasurements = new PartialSectionMeasurements()
                    {
                        Height = subPartSections.Count > 0 ? subPartSectionHeight + chartMeasurements.SectionTopPadding : subPartSectionHeight - sectionTopPadding,
                        LineCount = subpartSectionLinesToDisplay
                    };
                    subPartSections.Add(partialSectionMeasurements);
                    currentSectionHeight = 0;
                    subPartSectionHeight = (measuredLineHeight + chartMeasurements.SectionTopPadding);
                    subpartSectionLinesToDisplay = 1;
                }
            }

            // The lines left over always become the last piece. An empty section still returns one
            // entry, with Height sectionTopPadding and LineCount 0.
            subPartSections.Add(new PartialSectionMeasurements() { Height = subPartSectionHeight, LineCount = subpartSectionLinesToDisplay });

            return subPartSections;
        }

        public static FormsMeasuredSection FromSection(Section section, ChartCustomizations chartCustomizations, bool isHighlighted, bool isLooping)
        {
            var chartMeasurements = chartCustomizations.GetChartMeasurements();

            var measuredSection = section.CopyTo<FormsMeasuredSection>();
            var measuredLines = new List<FormsMeasuredLine>();

            measuredSection.Name = measuredSection.DetermineSectionName(chartCustomizations);
            var chartType = chartCustomizations.ChartType.Type;

            // Sections with hidden lines, and every section in MD-only charts, skip line measuring
            // and get only the flags and an empty line list.
            if (!section.ShouldShowLines(chartCustomizations) || chartType == ChartType.MDOnly)
            {
                measuredSection.Height = 0;

                if (chartType == ChartType.MDOnly && !string.IsNullOrEmpty(section.MDNotes) && chartCustomizations.IsMDNotesEnabled)
                {
                    // One font-size row for each newline-separated note line, plus padding. With
                    // FontSizeValue 16, "a\nb" gives 32 plus SectionTopPadding.
                    var mdNoteHeight = chartMeasurements.FontSizeValue * section.MDNotes.Split('\n').Length + chartMeasurements.SectionTopPadding;
                    measuredSection.Height = mdNoteHeight;
                }

                measuredSection.MeasuredLines = measuredLines;
                measuredSection.IsHighlighted = isHighlighted;
                // Looping is set only on a highlighted section.
                measuredSection.IsLooping = isHighlighted && isLooping;
                return measuredSection;
            }

            var sectionPixelHeight = chartMeasurements.SectionTopPadding;
            var xOffset = 0;

            // Full charts measure the coda lines in place of the normal lines whenever the section
            // has any.
            var linesToMeasure = chartCustomizations.ChartType.Type == ChartType.Full && section.CodaLines.Count > 0 ? section.CodaLines : section.Lines;
            foreach (var line in linesToMeasure)
            {
                // One ChordPro line can return several measured lines. Each one is stacked in
                // turn.
                var measuredLineParts = FormsMeasuredLine.FromChordProLine(line, chartType, chartMeasurements);
                foreach (var measuredLinePart in measuredLineParts)
                {
                    measuredLinePart.X = xOffset;
                    measuredLinePart.Y = sectionPixelHeight;
                    measuredLines.Add(measuredLinePart);
                    // With a padding of 10, line heights of 20 and a spacing of 4, the lines get Y
                    // values of 10, 34 and 58, and the running height ends at 82.
                    sectionPixelHeight += measuredLinePart.Height + chartMeasurements.LineSpacing;
                }
            }

            if (measuredLines.Count > 0)
            {
                // Removes the spacing added after the last line. In the example above the height
                // becomes 78, so the section ends at the bottom of its last line.
                sectionPixelHeight -= chartMeasurements.LineSpacing;
            }
            measuredSection.Height = sectionPixelHeight;
            measuredSection.MeasuredLines = measuredLines;
            measuredSection.IsHighlighted = isHighlighted;
            measuredSection.IsLooping = isHighlighted && isLooping;
            return measuredSection;
        }

        public void UpdateHighlightedSection(int highlightSectionID, bool? isLooping)
        {
            // Uses the same matching rule as the chart: 0 clears the highlight, and either ID can
            // match.
            IsHighlighted = highlightSectionID != 0 && (highlightSectionID == SetlistSongSectionID || highlightSectionID == ID);
            // With null, IsLooping keeps its earlier value even if IsHighlighted has just changed.
            if (isLooping != null)
            { 
                IsLooping = IsHighlighted && (bool)isLooping;
            }
        }

        public void UpdateOutlineForThemeChange()
        {
            // Flipping the inherited flag makes its value change on every call, whatever it was
            // before.
            OutlineColorChangeTrigger = !OutlineColorChangeTrigger;
        }

    }
}
