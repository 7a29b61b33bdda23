/*
 * Player data for a rehearsal mix: song details, artwork URLs, duration, original key and preview
 * flag, plus part categories, stems, sections and arrangement sections.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class PlayerResultDTO : ApiResultDTO
    {
        public PlayerResultDTO()
        {
        }

        /// <summary>
        /// Title binds to the song key, and the two album URLs to albumURL and albumURL2x.
        /// </summary>
        [JsonProperty("song")]
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string SongUrl { get; set; }
        [JsonProperty("albumURL")]
        public string AlbumUrl { get; set; }
        [JsonProperty("albumURL2x")]
        public string Album2xUrl { get; set; }
        public double Duration { get; set; }
        public int OriginalKeyID { get; set; }
        public bool IsPreview { get; set; }
        /// <summary>
        /// None of these collections is initialized here, so each is null unless the JSON fills it.
        /// </summary>
        public IEnumerable<PartCategoryDTO> PartCategories { get; set; }
        public IEnumerable<StemDTO> Stems { get; set; }
        public IEnumerable<SectionDTO> Sections { get; set; }
        public IEnumerable<ArrangementSectionDTO> ArrangementSections { get; set; }
    }
}
