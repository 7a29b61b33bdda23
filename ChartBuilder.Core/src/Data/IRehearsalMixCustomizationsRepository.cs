using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.Data
{
    public interface IRehearsalMixCustomizationsRepository : ISingleValueRepository<RehearsalMixCustomizations>
    {
    }
}
