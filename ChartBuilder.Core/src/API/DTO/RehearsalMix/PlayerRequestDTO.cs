/*
 * Request for rehearsal player data for a song, with its setlist song and demo setlist song IDs
 * fixed at construction.
 */
namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class PlayerRequestDTO
    {
        public PlayerRequestDTO(int songID, int setlistSongID, int demoSetlistSongID)
        {
            SongID = songID;
            SetlistSongID = setlistSongID;
            DemoSetlistSongID = demoSetlistSongID;
        }

        public int SongID { get; }
        public int SetlistSongID { get; }
        public int DemoSetlistSongID { get; }
    }
}
