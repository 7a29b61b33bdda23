/*
 * Reports the song and section selected during playback sync by setlist ID, setlist song ID, song
 * section ID and setlist song section ID.
 */
namespace ChartBuilder.Core.Messages
{
    public class PlaybackSyncSetlistSongSelectedMessage
    {
        public PlaybackSyncSetlistSongSelectedMessage(int setlistID, int setlistSongID, int songSectionID, int setlistSongSectionID)
        {
            SetlistID = setlistID;
            SetlistSongID = setlistSongID;
            SongSectionID = songSectionID;
            SetlistSongSectionID = setlistSongSectionID;
        }

        public int SetlistID { get; }
        public int SetlistSongID { get; }
        public int SongSectionID { get; }
        public int SetlistSongSectionID { get; }
    }
}
