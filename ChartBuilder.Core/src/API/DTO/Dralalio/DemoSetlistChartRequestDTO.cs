/*
 * Request naming a demo setlist chart by song, setlist song, site and language IDs; all four are
 * set once in the constructor and are read-only afterward.
 */
namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class DemoSetlistChartRequestDTO
    {
        public DemoSetlistChartRequestDTO(int songID, int setlistSongID, int siteID, int languageID)
        {
            SongID = songID;
            SetlistSongID = setlistSongID;
            SiteID = siteID;
            LanguageID = languageID;
        }

        public int SongID { get; }
        public int SetlistSongID { get; }
        public int SiteID { get; }
        public int LanguageID { get; }
    }
}
