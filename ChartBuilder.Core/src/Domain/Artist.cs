using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// ChartBuilder Artist / band index
    /// </summary>
    public class Artist : Subcategory
    {
        public Artist()
        {
            SubcategoryType = SubcategoryType.Artists;
        }

        /// <summary>
        /// The number of albums for the current artist
        /// </summary>
        public int AlbumCount { get; set; }

        /// <summary>
        /// Returns the formatted text for the album count
        /// </summary>
        public string AlbumCountDescription => string.Format(AppResources.AlbumCountText, AlbumCount);
    }
}
