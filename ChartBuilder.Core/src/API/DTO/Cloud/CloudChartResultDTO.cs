/*
 * Full cloud chart returned by the API: song metadata plus its sections, PDFs and arrangements.
 * The constructor gives all three collections empty lists, so a new result can be enumerated
 * without null checks, though JSON data may still replace them.
 */
using ChartBuilder.Core.API.DTO.Arrangements;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Cloud
{
    public class CloudChartResultDTO : ApiResultDTO
    {
        public CloudChartResultDTO()
        {
            Sections = new List<CloudChartSectionDTO>();
            Pdfs = new List<PdfListItemDTO>();
            Arrangements = new List<ArrangementListItemDTO>();
        }
        /// <summary>
        /// Bound to cloudID, the key also used by CloudChartLiteDTO and CloudChartRequestDTO.
        /// </summary>
        [JsonProperty("cloudID")]
        public int ID { get; set; }
        public int LibraryID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string TimeSignature { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public decimal Bpm { get; set; }
        public int Version { get; set; }
        public string ImageUrlFull { get; set; }
        public string ImageUrlThumb { get; set; }
        public double Duration { get; set; }
        public List<CloudChartSectionDTO> Sections { get; set; }
        public List<PdfListItemDTO> Pdfs { get; set; }
        public List<ArrangementListItemDTO> Arrangements { get; set; }
    }
}
