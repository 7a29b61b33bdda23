/*
 * API result carrying cloud chart summaries; Charts starts as an empty list, so a new instance
 * holds no null list.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Cloud
{
    public class CloudChartListResultDTO : ApiResultDTO
    {
        public CloudChartListResultDTO()
        {
            Charts = new List<CloudChartLiteDTO>();
        }

        public List<CloudChartLiteDTO> Charts { get; set; }
    }
}
