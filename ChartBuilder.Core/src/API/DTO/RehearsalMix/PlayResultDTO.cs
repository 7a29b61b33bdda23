/*
 * Play result carrying one mix URL, read from the mixURL JSON key.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class PlayResultDTO : ApiResultDTO
    {
        public PlayResultDTO()
        {
        }

        [JsonProperty("mixURL")]
        public string MixUrl { get; set; }
    }
}
