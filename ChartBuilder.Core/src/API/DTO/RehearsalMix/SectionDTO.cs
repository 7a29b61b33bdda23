/*
 * Timed section marker for the rehearsal player, with two colors.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class SectionDTO
    {
        public SectionDTO()
        {
        }

        public int TypeID { get; set; }
        public int SectionID { get; set; }
        public string TimeStamp { get; set; }
        public string ColorLight { get; set; }
        /// <summary>
        /// The dark color is read from the plain color key.
        /// </summary>
        [JsonProperty("color")]
        public string ColorDark { get; set; }
    }
}
