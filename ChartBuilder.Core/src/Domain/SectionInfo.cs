/*
 * Plain carrier of a section's ID, title, abbreviation and colour strings, without Section's
 * lines, keys or change notification.
 */
namespace ChartBuilder.Core.Domain
{
    public class SectionInfo
    {
        public int SectionID { get; set; }
        public string Title { get; set; }

        public string Abbreviation { get; set; }
        public string ColorCircleLight { get; set; }
        public string ColorCircleDark { get; set; }
        public string ColorText { get; set; }
        public string ColorBg { get; set; }
        public string ColorBorder { get; set; }
    }
}
