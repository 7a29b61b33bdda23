/*
 * Stores Chart records as ChartBlob rows and adds bulk deletion by chart type. Both public delete
 * methods funnel into one private helper that runs a raw DELETE through the base retry wrapper,
 * passing 3 as its count.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using Microsoft.AppCenter.Analytics;
using NLog;
using NLog.Fluent;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Data
{
    public class ChartRepository : Repository<Chart, ChartBlob>, IChartRepository
    {
        public ChartRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }

        /// <summary>
        /// Catalog charts are the ones stored with the DralalioChart type.
        /// </summary>
        public Task DeleteAllCatalogChartsAsync(ContextType context)
        {
            return DeleteAllChartsOfType(context, ChartContentType.DralalioChart);
        }

        public Task DeleteAllCloudChartsAsync (ContextType context)
        {
            return DeleteAllChartsOfType(context, ChartContentType.CloudChart);
        }

        private Task DeleteAllChartsOfType(ContextType context, ChartContentType chartType)
        {
            return AttemptAndRetry(async () =>
            {
                var conn = await GetConnectionAsync(context).ConfigureAwait(false);
                // Table and column names come from nameof, so they track the ChartBlob class, and
                // the filter compares ChartType with the enum's integer value.
                var sql = $"DELETE FROM {nameof(ChartBlob)} WHERE {nameof(ChartBlob.ChartType)} = {(int) chartType}";
                await conn.ExecuteAsync(sql).ConfigureAwait(false);
            }, 3);
        }
    }
}
