using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IChartCustomizationsRepository : ISingleValueRepository<ChartCustomizations>
    {
    }
}
