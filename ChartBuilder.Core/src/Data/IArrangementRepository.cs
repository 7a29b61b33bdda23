using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;

namespace ChartBuilder.Core.Data
{
    public interface IArrangementRepository : IRepository<Arrangement>
    {
    }
}
