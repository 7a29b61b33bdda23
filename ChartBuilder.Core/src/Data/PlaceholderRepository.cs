/*
 * Repository for Placeholder records stored as PlaceholderBlob, with all behavior inherited from
 * the generic Repository base.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class PlaceholderRepository : Repository<Placeholder, PlaceholderBlob>, IPlaceholderRepository
    {
        public PlaceholderRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
