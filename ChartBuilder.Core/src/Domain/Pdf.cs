/*
 * Describes a PDF chart with its library, content type, key, part and download state, and builds a
 * display title from them.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Domain
{
    public class Pdf : IIdentity<int>
    {
        private Lazy<string> _title;

        public Pdf()
        {
            // The title is built on the first read of Title and then cached, so later changes to
            // Description, Part or Key do not show. With Description "Lead", no Part and Key "G"
            // it reads "Lead - (G)"; with Part "Horn" it reads "Lead - Horn - (G)".
            _title = new Lazy<string>(() => string.IsNullOrEmpty(Part) ? $"{Description} - ({Key})" : $"{Description} - {Part} - ({Key})");
        }

        public int ID { get; set; }
        public int LibraryID { get; set; }
        public ChartContentType? ContentType { get; set; }
        public string Description { get; set; }
        public int KeyID { get; set; }
        public string Key { get; set; }
        public bool IsDownloaded { get; set; }
        public string Part { get; set; }
        public string Title => _title.Value;
    }
}
