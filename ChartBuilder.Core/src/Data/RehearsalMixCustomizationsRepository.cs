/*
 * Repository for the one RehearsalMixCustomizations value, stored as a
 * RehearsalMixCustomizationsBlob, with all behavior inherited from the SingleValueRepository base.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain.RehearsalMix;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class RehearsalMixCustomizationsRepository : SingleValueRepository<RehearsalMixCustomizations, RehearsalMixCustomizationsBlob>, IRehearsalMixCustomizationsRepository
    {
        public RehearsalMixCustomizationsRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
