/*
 * Artist entry usable as an ISubcategoryDTO; JsonProperty attributes tie ID and Name to the
 * artistID and artist keys.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class ArtistDTO : ISubcategoryDTO
    {
        public ArtistDTO()
        {
        }

        [JsonProperty("artistID")]
        public int ID { get; set; }
        [JsonProperty("artist")]
        public string Name { get; set; }
        /// <summary>
        /// Obsolete image fields warn on use but still bind to image and image2x; ImageUrlThumb and
        /// ImageUrlFull replace them.
        /// </summary>
        [Obsolete("This is replaced by ImageUrlThumb property")]
        [JsonProperty("image")]
        public string ImageUrl { get; set; }
        [Obsolete("This is replaced by ImageUrlFull property")]
        [JsonProperty("image2x")]
        public string Image2xUrl { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
        public int AlbumCount { get; set; }
    }
}
