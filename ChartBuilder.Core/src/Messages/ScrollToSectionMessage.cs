/*
 * Asks for a scroll to a section located by chart, setlist song, song section and setlist song
 * section IDs. FromPlaybackSync stays false unless it is set after construction.
 */
namespace ChartBuilder.Core.Messages
{
    public class ScrollToSectionMessage
    {
        public ScrollToSectionMessage(int chartID, int setlistSongID, int songSectionID, int setlistSongSectionID)
        {
            ChartID = chartID;
            SetlistSongID = setlistSongID;
            SongSectionID = songSectionID;
            SetlistSongSectionID = setlistSongSectionID;
        }

        public int ChartID { get; }
        public int SetlistSongID { get; }
        public int SongSectionID { get; }
        public int SetlistSongSectionID { get; }
        public bool FromPlaybackSync { get; set; }
    }
}
