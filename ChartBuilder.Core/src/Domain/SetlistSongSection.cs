/*
 * Places a section within a setlist song; SongDetails.GetSetlistSections matches SongSectionID
 * against Section.SectionID.
 */
namespace ChartBuilder.Core.Domain
{
    public class SetlistSongSection
    {
        public int SetlistSongID { get; set; }
        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
        public int SectionID { get; set; }
        public int Order { get; set; }
    }
}
