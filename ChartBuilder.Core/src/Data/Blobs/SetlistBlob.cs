/*
 * Stores a Setlist as serialized bytes under its ID. Title, pinned flag, date and version are
 * copied into their own columns, so lists can be sorted or filtered without deserializing every
 * setlist.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Data.Blobs
{
    public class SetlistBlob : IdentityBlob<int, Setlist>
    {
        public override void Initialize(Setlist value)
        {
            Title = value.Title;
            IsPinned = value.IsPinned;
            SetlistDate = value.SetlistDate;
            Version = value.Version;
            base.Initialize(value);
        }
        public bool IsPinned { get; set; }
        public DateTime SetlistDate { get; set; }
        public string Title { get; set; }
        public int Version { get; set; }
    }
}
