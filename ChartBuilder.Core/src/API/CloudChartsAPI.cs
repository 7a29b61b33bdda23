using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO.Cloud;

namespace ChartBuilder.Core.API
{
    public class CloudChartsAPI : ICloudChartsAPI
    {
        private readonly IApiProcessor _apiProcessor;

        public CloudChartsAPI(IApiProcessor apiProcessor)
        {
            _apiProcessor = apiProcessor;
        }

        public Task<CloudChartListResultDTO> GetCloudChartListAsync()
        {
            return _apiProcessor.PostAsync<CloudChartListResultDTO, object>(ApiResourceString.CloudChartList, null);
        }

        public Task<CloudChartResultDTO> GetCloudChartAsync(int id)
        {
            var request = new CloudChartRequestDTO(id);
            return _apiProcessor.PostAsync<CloudChartResultDTO, CloudChartRequestDTO>(ApiResourceString.CloudChart, request);
        }
    }
}
