/*
 * Immutable message holding a section ID and a flag for whether the top of that section is meant.
 */
namespace ChartBuilder.XForms.Messages
{
    public class DrawOnCorrespondingPartialSectionMessage
    {
        public int SectionID { get; }

        public bool IsTopOfSection { get; }

        public DrawOnCorrespondingPartialSectionMessage(int sectionID, bool isTopOfSection)
        {
            SectionID = sectionID;
            IsTopOfSection = isTopOfSection;
        }
    }
}
