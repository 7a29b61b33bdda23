/*
 * Extends the generic Chart repository with bulk deletes of catalog or cloud charts per context.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Data
{
    public interface IChartRepository : IRepository<Chart>
    {
        Task DeleteAllCatalogChartsAsync(ContextType context);
        Task DeleteAllCloudChartsAsync(ContextType context);

    }
}
