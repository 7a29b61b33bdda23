/*
 * Request to play a rehearsal mix by stem, key and mix type, carrying both a setlist song ID and a
 * demo setlist song ID; all values are read-only after construction.
 */
namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class PlayRequestDTO
    {
        public PlayRequestDTO(int stemID, int keyID, string mixType, int setlistSongID, int demoSetlistSongID)
        {
            StemID = stemID;
            KeyID = keyID;
            MixType = mixType;
            SetlistSongID = setlistSongID;
            DemoSetlistSongID = demoSetlistSongID;
        }

        public int StemID { get; }
        public int KeyID { get; }
        public string MixType { get; }
        public int SetlistSongID { get; }
        public int DemoSetlistSongID { get; }
    }
}
