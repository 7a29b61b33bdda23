/*
 * Immutable link between an arrangement section, a song section and a section, with its position;
 * all four values are set only through the constructor.
 */
namespace ChartBuilder.Core.Domain.Arrangements
{
    public class ArrangementSection
    {
        public ArrangementSection(int arrangementSectionID, int songSectionID, int sectionID, int order)
        {
            ArrangementSectionID = arrangementSectionID;
            SongSectionID = songSectionID;
            SectionID = sectionID;
            Order = order;
        }

        public int ArrangementSectionID { get; }
        public int SongSectionID { get; }
        public int SectionID { get; }
        public int Order { get; }
    }
}
