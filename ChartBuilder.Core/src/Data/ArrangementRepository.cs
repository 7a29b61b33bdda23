/*
 * Repository for Arrangement records stored as ArrangementBlob, with all behavior inherited from
 * the generic Repository base.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class ArrangementRepository : Repository<Arrangement, ArrangementBlob>, IArrangementRepository
    {
        public ArrangementRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
