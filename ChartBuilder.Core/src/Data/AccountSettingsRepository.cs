/*
 * Repository for the one AccountSettings value, stored as an AccountSettingsBlob; all reading and
 * writing comes from the SingleValueRepository base, given the account provider.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class AccountSettingsRepository : SingleValueRepository < AccountSettings, AccountSettingsBlob >, IAccountSettingsRepository
    {
        public AccountSettingsRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
