/*
 * Request body naming one cloud chart by an ID fixed at construction and sent under the cloudID
 * key.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Cloud
{
    public class CloudChartRequestDTO
    {
        public CloudChartRequestDTO(int id)
        {
            ID = id;
        }

        [JsonProperty("cloudID")]
        public int ID { get; }
    }
}
