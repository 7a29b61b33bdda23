/*
 * Stores rehearsal-mix SongDetails as serialized bytes under its ID. It copies the song,
 * setlist-song and demo setlist-song IDs into separate columns, so rows can be matched on them
 * without deserializing.
 */
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.Data.Blobs
{
    public class RehearsalMixSongDetailsBlob : IdentityBlob<int, SongDetails>
    {
        public int SongID { get; set; }
        public int SetlistSongID { get; set; }
        public int DemoSetlistSongID { get; set; }

        public override void Initialize(SongDetails value)
        {
            base.Initialize(value);
            SongID = value.SongID;
            SetlistSongID = value.SetlistSongID;
            DemoSetlistSongID = value.DemoSetlistSongID;
        }
    }
}
