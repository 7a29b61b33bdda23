using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class PurchasedChartListResultDTO : ApiResultDTO
    {
        public PurchasedChartListResultDTO()
        {
            Charts = new List<PurchasedChartInfoDTO>();
        }

        public List<PurchasedChartInfoDTO> Charts { get; set; }
    }
}
