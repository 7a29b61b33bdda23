/*
 * Stores a Placeholder as serialized bytes under its ID, and copies SongID and Version into their
 * own columns so they can be read without deserializing.
 */
using ChartBuilder.Core.Domain;


namespace ChartBuilder.Core.Data.Blobs
{
    public class PlaceholderBlob : IdentityBlob<int, Placeholder>
    {
        public int SongID { get; set; }
        public int Version { get; set; }
        public override void Initialize(Placeholder value)
        {
            base.Initialize(value);
            SongID = value.SongID;
            Version = value.Version;
        }
    }
}
