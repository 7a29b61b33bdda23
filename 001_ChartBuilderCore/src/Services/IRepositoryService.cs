using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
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
