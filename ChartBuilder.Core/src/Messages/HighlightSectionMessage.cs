/*
 * Asks receivers to highlight the song section with this ID.
 */
namespace ChartBuilder.Core.Messages
{
    public class HighlightSectionMessage
    {
        public HighlightSectionMessage(int sectionID)
        {
            SectionID = sectionID;
        }

        public int SectionID { get; }
    }
}
