using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// ChartBuilder album
    /// </summary>
    public class Album : Subcategory
    {
        public Album()
        {
            SubcategoryType = SubcategoryType.Albums;
        }

        /// <summary>
        /// Unique identifier of the related artist
        /// </summary>
        public int ArtistID { get; set; }

        /// <summary>
        /// Name of the artist/band this album belongs to
        /// </summary>
        public string ArtistName { get; set; }

        public string ImageHeroUrl { get; set; }
        public string ImageHero2xUrl { get; set; }
    }
}
