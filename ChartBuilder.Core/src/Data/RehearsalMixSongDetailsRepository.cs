/*
 * Looks up the stored song details for a rehearsal mix by song ID, optionally narrowed by setlist
 * song and demo setlist song IDs. The SQL is built from the blob type's table and column names,
 * and the first matching row is returned deserialized, or null when nothing matches. The lookup
 * runs under the shared retry policy.
 */
namespace ChartBuilder.Core.Data
{
    using Blobs;
    using Domain.RehearsalMix;
    using Enum;
    using Interfaces;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Utility;

    public class RehearsalMixSongDetailsRepository : Repository<SongDetails, RehearsalMixSongDetailsBlob>, IRehearsalMixSongDetailsRepository
    {
        public RehearsalMixSongDetailsRepository(IAccountProvider accountProvider) : base(accountProvider) { }

        public async Task<SongDetails> GetAsync(int songID, int setlistSongID, int demoSetlistSongID, ContextType context)
        {
            return await AttemptAndRetry<SongDetails>(async () =>
            {
                App.Logger().Trace(
                    $"Get RehearsalMix {nameof(SongDetails)}[{songID}, {setlistSongID}, {demoSetlistSongID}] from repository");

                var connection = await GetConnectionAsync(context);

                var query = $"SELECT * FROM {nameof(RehearsalMixSongDetailsBlob)} WHERE {nameof(RehearsalMixSongDetailsBlob.SongID)} = {songID}";

                // A zero or negative ID adds no filter: for (5, 0, 9) the query ends WHERE SongID
                // = 5 AND DemoSetlistSongID = 9.
                if (setlistSongID > 0)
                {
                    query = $"{query} AND {nameof(RehearsalMixSongDetailsBlob.SetlistSongID)} = {setlistSongID}";
                }
                if (demoSetlistSongID > 0)
                {
                    query = $"{query} AND {nameof(RehearsalMixSongDetailsBlob.DemoSetlistSongID)} = {demoSetlistSongID}";
                }

                var blobs = await connection.QueryAsync<RehearsalMixSongDetailsBlob>(query);

                // Only the first row is used when several rows match.
                return blobs?.FirstOrDefault()?.DeserializeObject<SongDetails>();
            }).ConfigureAwait(false);
        }
    }
}
