/*
 * Stores a rehearsal-mix StemFileInfo as serialized bytes under its ID. It copies seven fields
 * into plain columns: song, stem, local key, mix key, mix type, guide flag and preview flag. Rows
 * can then be filtered on those fields, for example per song and key, without deserializing each
 * stem record.
 */
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.Data.Blobs
{
    public class RehearsalMixStemFileInfoBlob : IdentityBlob<int, StemFileInfo>
    {
        public int SongID { get; set; }
        public int StemID { get; set; }
        public int LocalKeyID { get; set; }
        public int RehearsalMixKeyID { get; set; }
        public string MixType { get; set; }
        public bool HasGuide { get; set; }
        public bool IsPreview { get; set; }

        public override void Initialize(StemFileInfo value)
        {
            base.Initialize(value);
            SongID = value.SongID;
            StemID = value.StemID;
            LocalKeyID = value.LocalKeyID;
            RehearsalMixKeyID = value.RehearsalMixKeyID;
            MixType = value.MixType;
            HasGuide = value.HasGuide;
            IsPreview = value.IsPreview;
        }
    }
}
