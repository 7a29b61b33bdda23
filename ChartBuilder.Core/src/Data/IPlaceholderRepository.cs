using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IPlaceholderRepository : IRepository<Placeholder>
    {
    }
}
