/*
 * Repository for Setlist items stored as SetlistBlob rows. All its behavior is inherited from
 * Repository<Setlist, SetlistBlob>, using the account provider it is given.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using ChartBuilder.Core.API;
using SQLite;
using Chordinator.Core;

namespace ChartBuilder.Core.Data
{
    public class SetlistRepository : Repository<Setlist, SetlistBlob>, ISetlistRepository
    {
        public SetlistRepository(IAccountProvider accountProvider) : base(accountProvider) {}
    }
}
