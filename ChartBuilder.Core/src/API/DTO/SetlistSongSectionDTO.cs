/*
 * Links a setlist song to one of its sections through setlist song, setlist song section, song
 * section and section IDs, with an Order.
 */
namespace ChartBuilder.Core.API.DTO
{
    public class SetlistSongSectionDTO
    {
        /// <summary>
        /// order defaults to 0 when the caller leaves it out.
        /// </summary>
        public SetlistSongSectionDTO(int setlistSongID, int setlistSongSectionID, int songSectionID, int sectionID, int order=0)
        {
            SetlistSongID = setlistSongID;
            SetlistSongSectionID = setlistSongSectionID;
            SongSectionID = songSectionID;
            SectionID = sectionID;
            Order = order;
        }

        public int SetlistSongID { get; set; }
        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
        public int SectionID { get; set; }
        public int Order { get; set; }
    }
}
