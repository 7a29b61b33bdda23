using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface ISetlistRepository : IRepository<Setlist>
    {
    }
}
