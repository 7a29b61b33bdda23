/*
 * Reduced setlist song record with ID, name, version, language and image URLs; AlbumUrl remains
 * only as an obsolete field.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class SetlistSongLite : IIdentity<int>
    {
        public int ID { get; set; }
        [System.Obsolete("replaced by ImageUrl[X] properties")]
        public string AlbumUrl { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public int LanguageID { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
    }
}
