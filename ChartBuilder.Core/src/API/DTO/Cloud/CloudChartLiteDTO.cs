/*
 * Summary of one cloud chart that Newtonsoft reads from or writes to JSON; several properties take
 * JsonProperty names that differ from their C# names.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO.Cloud
{
    public class CloudChartLiteDTO
    {
        public CloudChartLiteDTO()
        {
        }

        /// <summary>
        /// Serialized as cloudID, the same key CloudChartRequestDTO sends for a single chart.
        /// </summary>
        [JsonProperty("cloudID")]
        public int ID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        /// <summary>
        /// Obsolete, so any use raises a compiler warning, but it still binds to the album key.
        /// </summary>
        [Obsolete("This is replaced by ImageUrlFull property")]
        [JsonProperty("album")]
        public string AlbumUrl { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public DateTime DateCreation { get; set; }
        [JsonProperty("placeHolder")]
        public bool IsPlaceholder { get; set; }
        public decimal Bpm { get; set; }
        public string TimeSignature { get; set; }
    }
}
