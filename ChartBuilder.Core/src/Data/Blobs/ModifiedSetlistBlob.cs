/*
 * Stores a ModifiedSetlist as serialized bytes under its ID, with title, pinned flag, date and
 * version copied into their own columns.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Data.Blobs
{
    public class ModifiedSetlistBlob : IdentityBlob<int, ModifiedSetlist>
    {
        public override void Initialize(ModifiedSetlist value)
        {
            // These columns are set before base.Initialize. The two steps touch separate
            // properties, so their order does not change the result.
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
