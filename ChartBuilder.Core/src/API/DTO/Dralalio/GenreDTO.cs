/*
 * Genre entry usable as an ISubcategoryDTO, alongside albums and artists.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class GenreDTO : ISubcategoryDTO
    {
        public GenreDTO()
        {
        }

        /// <summary>
        /// Unlike the other subcategory types, these keys are capitalized: GenreID, Genre, Image
        /// and Image2x.
        /// </summary>
        [JsonProperty("GenreID")]
        public int ID { get; set; }
        [JsonProperty("Genre")]
        public string Name { get; set; }
        /// <summary>
        /// Obsolete; ImageUrlThumb and ImageUrlFull replace these two.
        /// </summary>
        [Obsolete("this is replaced by ImageUrlThumb property")]
        [JsonProperty("Image")]
        public string ImageUrl { get; set; }
        [Obsolete("this is replaced by ImageUrlFull property")]
        [JsonProperty("Image2x")]
        public string Image2xUrl { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
    }
}
