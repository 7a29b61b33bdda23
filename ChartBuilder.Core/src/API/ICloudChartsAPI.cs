/*
 * Async contract for fetching the cloud chart list, or one cloud chart by ID.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Cloud;

namespace ChartBuilder.Core.API
{
    public interface ICloudChartsAPI
    {
        Task<CloudChartListResultDTO> GetCloudChartListAsync();
        Task<CloudChartResultDTO> GetCloudChartAsync(int id);
    }
}
