using ChartBuilder.Core.API.DTO.Dralalio;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class PurchasedChartInfoDTO
    {
        public PurchasedChartInfoDTO()
        {
            Languages = new List<SongLanguageDTO>();
        }

        public int SongID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string AlbumUrl { get; set; }
        public DateTime? DatePurchased { get; set; }
        public DateTime? PlayOfTheWeekExpiration { get; set; }
        public int Version { get; set; }
        public string OriginalKey { get; set; }
        public int OriginalKeyID { get; set; }
        [JsonProperty("placeHolder")]
        public bool ShowPlaceholder { get; set; }
        public List<SongLanguageDTO> Languages { get; set; }
    }
}
