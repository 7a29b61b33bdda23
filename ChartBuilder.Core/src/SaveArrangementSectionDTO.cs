namespace ChartBuilder.Core
{
    public class SaveArrangementSectionDTO
    {
        public SaveArrangementSectionDTO(int songSectionID, int sectionID, int order)
        {
            SongSectionID = songSectionID;
            SectionID = sectionID;
            Order = order;
        }

        public int SongSectionID { get; }

        public int SectionID { get; }

        public int Order { get; }
    }
}
