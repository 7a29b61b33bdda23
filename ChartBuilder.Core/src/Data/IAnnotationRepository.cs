using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IAnnotationRepository : IRepository<ChartAnnotation>
    {
    }
}
