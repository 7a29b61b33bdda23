/*
 * Stores a SetlistLite as serialized bytes under its ID. Title, date and version are copied into
 * plain columns that can be read without deserializing.
 */
using ChartBuilder.Core.Domain;
using System;



namespace ChartBuilder.Core.Data.Blobs
{
    public class SetlistLiteBlob : IdentityBlob<int, SetlistLite>
    {
        public override void Initialize(SetlistLite value)
        {
            Title = value.Title;
            SetlistDate = value.SetlistDate;
            Version = value.Version;
            base.Initialize(value);
        }
        public string Title { get; set; }
        public DateTime SetlistDate { get; set; }
        public int Version { get; set; }
    }
}
