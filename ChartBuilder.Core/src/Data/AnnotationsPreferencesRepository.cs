/*
 * Repository for the one AnnotationsPreferences value, stored as an AnnotationsPreferencesBlob,
 * with all behavior inherited from the SingleValueRepository base.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class AnnotationsPreferencesRepository : SingleValueRepository<AnnotationsPreferences, AnnotationsPreferencesBlob>, IAnnotationsPreferencesRepository
    {
        public AnnotationsPreferencesRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
