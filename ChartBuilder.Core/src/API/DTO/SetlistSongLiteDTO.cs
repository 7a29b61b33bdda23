/*
 * Short form of a setlist song as listed in SetlistLiteDTO, with its name from the song key,
 * version, language and images.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistSongLiteDTO
    {
        public SetlistSongLiteDTO()
        {
        }

        [JsonProperty("setlistSongID")]
        public int ID { get; set; }
        [JsonProperty("song")]
        public string Name { get; set; }
        /// <summary>
        /// Obsolete; uses trigger a compiler warning in favor of the ImageUrl properties.
        /// </summary>
        [Obsolete("replaced by ImageUrl[X] properties")]
        public string AlbumUrl { get; set; }
        public int Version { get; set; }
        public int LanguageID { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
    }
}
