/*
 * Stores ModifiedSetlist records and adds ID listing and a search for an unused negative setlist
 * song ID. Each read override converts SetlistDate to local time after the base load, so callers
 * see local dates whichever read method they use.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Data
{
    public class ModifiedSetlistRepository : Repository<ModifiedSetlist, ModifiedSetlistBlob>, IModifiedSetlistRepository
    {
        public ModifiedSetlistRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }

        public async Task<List<int>> GetIDsAsync(ContextType context)
        {
            var list = new List<int>();
            // With an invalid account context no query runs and an empty list comes back.
            if(IsAccountContextValid(context))
            {
                SQLiteAsyncConnection conn = await GetConnectionAsync(context);
                // Only the ID column is selected; each blob comes back with just ID filled, which
                // is all the Select reads.
                string sql = $"SELECT {nameof(ModifiedSetlistBlob.ID)} FROM {nameof(ModifiedSetlistBlob)}";
                list = (await conn.QueryAsync<ModifiedSetlistBlob>(sql)).Select(b => b.ID).ToList();
            }
            return list;
        }

        /// <summary>
        /// Searches downward from -1 for an ID that no song in any stored setlist uses. With
        /// existing song IDs -1, -2 and 7 the loop tries -1, -2, then -3 and returns -3; with no
        /// setlists it returns -1 at once.
        /// </summary>
        public async Task<int> GetUniqueSetlistSongIDAsync(ContextType context)
        {
            int setlistSongID = -1;

            var list = await GetAllAsync(context);
            if (list?.Count > 0)
            {
                var allSetlistSongs = new List<SetlistSong>();
                list.ForEach(setlist => allSetlistSongs.AddRange(setlist.Songs));

                bool found = true;
                while (found)
                {
                    found = allSetlistSongs.Any(s => s.ID == setlistSongID);

                    if (found)
                        setlistSongID -= 1;
                }
            }
            return setlistSongID;
        }

        public override async Task<ModifiedSetlist> GetAsync(int id, ContextType context)
        {
            ModifiedSetlist setlist = await base.GetAsync(id, context);
            if (setlist != null)
            {
                // ToLocalTime treats an Unspecified date as UTC and leaves a Local one unchanged.
                setlist.SetlistDate = setlist.SetlistDate.ToLocalTime();
            }
            return setlist;
        }

        public override async Task<List<ModifiedSetlist>> GetAsync(IEnumerable<int> ids, ContextType context)
        {
            List<ModifiedSetlist> setlists = await base.GetAsync(ids, context);
            // A null list is returned as is.
            if (setlists != null)
            {
                foreach (ModifiedSetlist setlist in setlists)
                {
                    setlist.SetlistDate = setlist.SetlistDate.ToLocalTime();
                }
            }
            return setlists;
        }

        public override async Task<List<ModifiedSetlist>> GetAllAsync(ContextType context)
        {
            List<ModifiedSetlist> setlists = await base.GetAllAsync(context);
            if (setlists != null)
            {
                foreach (ModifiedSetlist setlist in setlists)
                {
                    setlist.SetlistDate = setlist.SetlistDate.ToLocalTime();
                }
            }
            return setlists;
        }
    }
}
