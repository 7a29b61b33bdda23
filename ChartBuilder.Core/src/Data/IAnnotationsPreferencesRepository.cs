using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IAnnotationsPreferencesRepository : ISingleValueRepository<AnnotationsPreferences>
    {
    }
}
