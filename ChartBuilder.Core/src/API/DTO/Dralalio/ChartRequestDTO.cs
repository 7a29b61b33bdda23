/*
 * Request for a chart by chart-language ID, sent under the ClID key that SetlistSongDTO also
 * reads.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class ChartRequestDTO
    {
        public ChartRequestDTO(int chartLanguageID)
        {
            ChartLanguageID = chartLanguageID;
        }

        [JsonProperty("ClID")]
        public int ChartLanguageID { get; }
    }
}
