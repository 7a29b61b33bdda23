using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public interface IRepositoryService
    {
        Task PurgeOfflineArrangementDataAsync();
        Task PurgeOfflineCatalogChartDataAsync();
        Task PurgeOfflineCloudChartDataAsync();
        Task PurgeOfflineDataAsync();
        Task PurgeOfflinePDFDataAsync();
        Task PurgeOfflineCatalogPDFDataAsync();
        Task PurgeOfflineCloudPDFDataAsync();
        Task PurgeOfflineRehearsalMixDataAsync();
        Task PurgeOfflineSetlistDataAsync();
    }
}
