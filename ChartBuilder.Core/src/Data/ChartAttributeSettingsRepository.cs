/*
 * Repository for ChartAttributeSettings records stored as ChartAttributeSettingsBlob, adding
 * nothing to the generic Repository base.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class ChartAttributeSettingsRepository : Repository<ChartAttributeSettings, ChartAttributeSettingsBlob>, IChartAttributeSettingsRepository
    {
        public ChartAttributeSettingsRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
