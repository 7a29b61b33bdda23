/*
 * One song within an album detail, with its track order, duration, languages, key, tempo, status
 * and availability flags.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class AlbumSongDTO
    {
        public AlbumSongDTO()
        {
        }

        public int SongID { get; set; }
        public int Order { get; set; }
        public string Title { get; set; }
        public double Duration { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null unless the JSON supplies it.
        /// </summary>
        public List<SongLanguageDTO> Languages { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public decimal Bpm { get; set; }
        public string TimeSignature { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// These two flags bind to chartAvailable and placeHolder rather than their C# names.
        /// </summary>
        [JsonProperty("chartAvailable")]
        public bool HasChartAvailable { get; set; }
        [JsonProperty("placeHolder")]
        public bool ShowPlaceholder { get; set; }
    }
}
