/*
 * Height and line count of one page-sized piece of a section, as produced by
 * CalculatePartialSectionMeasurements.
 */
namespace ChartBuilder.XForms.Utility
{
    public struct PartialSectionMeasurements
    {
        public float Height { get; set; }

        public int LineCount { get; set; }
    }
}
