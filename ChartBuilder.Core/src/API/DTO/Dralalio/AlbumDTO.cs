/*
 * Album entry usable as an ISubcategoryDTO; JsonProperty attributes map its ID, name, artist and
 * image fields onto keys such as albumID, album and artist.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class AlbumDTO : ISubcategoryDTO
    {
        public AlbumDTO()
        {
        }

        [JsonProperty("albumID")]
        public int ID { get; set; }
        [JsonProperty("album")]
        public string Name { get; set; }
        public int ArtistID { get; set; }
        [JsonProperty("artist")]
        public string ArtistName { get; set; }
        /// <summary>
        /// Both obsolete image fields warn on use yet still bind to image and image2x, so payloads
        /// with those keys keep filling them.
        /// </summary>
        [Obsolete("This is replaced by ImageUrlThumb property")]
        [JsonProperty("image")]
        public string ImageUrl { get; set; }
        [Obsolete("This is replaced by ImageUrlFull")]
        [JsonProperty("image2x")]
        public string Image2xUrl { get; set; }
        [JsonProperty("imageHero")]
        public string ImageHeroUrl { get; set; }
        [JsonProperty("imageHero2x")]
        public string ImageHero2xUrl { get; set; }
        
        public string ImageUrlThumb { get; set; }
        /// <summary>
        /// Obsolete and without a JsonProperty, so it binds under its own name; ImageHero2xUrl
        /// holds the same value.
        /// </summary>
        [Obsolete("ImageUrlFull is replaced by ImageHero2xUrl (was removed from albumDTO since it has the same value)")]
        public string ImageUrlFull { get; set; }
        
    }
}
