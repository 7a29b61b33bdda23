/*
 * One section of a cloud chart, carrying its title, abbreviation, ChordPro text, color strings and
 * MdNotes.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO.Cloud
{
    public class CloudChartSectionDTO
    {
        public CloudChartSectionDTO()
        {
        }

        /// <summary>
        /// Serialized as songSectionID; SectionID below is a separate value under its own key.
        /// </summary>
        [JsonProperty("songSectionID")]
        public int ID { get; set; }
        public string Title { get; set; }
        public string Abbreviation { get; set; }
        public string ChordPro { get; set; }
        /// <summary>
        /// Obsolete, so reads produce a compiler warning; ColorCircleLight is the property to use.
        /// </summary>
        [Obsolete("Use ColorCircleLight instead")]
        public string ColorCircle { get; set; }
        public string ColorCircleLight { get; set; }
        public string ColorCircleDark { get; set; }
        public string ColorText { get; set; }
        public string ColorBg { get; set; }
        public string ColorBorder { get; set; }
        public string MdNotes { get; set; }
        public int SectionID { get; set; }
    }
}
