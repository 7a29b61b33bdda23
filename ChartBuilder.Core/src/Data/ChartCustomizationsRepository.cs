/*
 * Repository for the one ChartCustomizations value, stored as a ChartCustomizationsBlob, with all
 * behavior inherited from SingleValueRepository.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class ChartCustomizationsRepository : SingleValueRepository<ChartCustomizations, ChartCustomizationsBlob>, IChartCustomizationsRepository
    {
        public ChartCustomizationsRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
