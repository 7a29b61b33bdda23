/*
 * Time signature option whose ID and Name come from the timeID and title keys.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class TimeSignatureDTO
    {
        public TimeSignatureDTO()
        {
        }

        [JsonProperty("timeID")]
        public int ID { get; set; }
        [JsonProperty("title")]
        public string Name { get; set; }
    }
}
