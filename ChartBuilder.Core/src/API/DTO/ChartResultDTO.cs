using ChartBuilder.Core.API.DTO.Arrangements;
using ChartBuilder.Core.API.DTO.Dralalio;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class ChartResultDTO : ApiResultDTO
    {
        public ChartResultDTO()
        {
            Sections = new List<ChartSectionDTO>();
            Pdfs = new List<PdfListItemDTO>();
            Arrangements = new List<ArrangementListItemDTO>();
        }

        public int SongID { get; set; }
        [JsonProperty("ClID")]
        public int ChartLanguageID { get; set; }
        public int LibraryID { get; set; }
        public string Title { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public decimal Bpm { get; set; }
        public string Writers { get; set; }
        public string Copyright { get; set; }
        public string Ccli { get; set; }
        public int Version { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string ImageURLFull { get; set; }
        public string ImageURLThumb { get; set; }
        [JsonProperty("timeID")]
        public int TimeSignatureID { get; set; }
        public string TimeSignature { get; set; }
        [JsonProperty("placeHolder")]
        public bool IsPlaceholder { get; set; }
        public double Duration { get; set; }
        public bool HasRehearsalMix { get; set; }
        public List<ChartSectionDTO> Sections { get; set; }
        public List<SongLanguageDTO> Languages { get; set; }
        public List<PdfListItemDTO> Pdfs { get; set; }
        public List<ArrangementListItemDTO> Arrangements { get; set; }
    }
}
