using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IChartAttributeSettingsRepository : IRepository<ChartAttributeSettings>
    {
    }
}
