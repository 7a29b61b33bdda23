/*
 * Song key entry whose ID and Key come from the keyID and title JSON keys.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class SongKeyDTO
    {
        public SongKeyDTO()
        {
        }

        [JsonProperty("keyID")]
        public int ID { get; set; }
        [JsonProperty("title")]
        public string Key { get; set; }
    }
}
