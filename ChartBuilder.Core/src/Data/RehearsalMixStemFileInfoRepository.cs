/*
 * Reads rehearsal mix stem file records from the per-context SQLite database and removes a
 * leftover table of JS mix files from the application database. Both reads run a SELECT against
 * the blob table under the retry policy and deserialize each row's blob into StemFileInfo. The
 * single lookup returns the first row or null, and the list lookup returns every match. The delete
 * path runs once without retries and logs a failure rather than throwing it.
 */
namespace ChartBuilder.Core.Data
{
    using Blobs;
    using Domain.RehearsalMix;
    using Enum;
    using Interfaces;
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using Utility;
    using System.Linq;

    public class RehearsalMixStemFileInfoRepository : Repository<StemFileInfo, RehearsalMixStemFileInfoBlob>, IRehearsalMixStemFileInfoRepository
    {
        public RehearsalMixStemFileInfoRepository(IAccountProvider accountProvider) : base(accountProvider) { }

        public async Task<StemFileInfo> GetAsync(int stemID, int rehearsalMixKeyID, string mixType, bool isCustomArrangement, bool isPreview, ContextType context)
        {
            return await AttemptAndRetry<StemFileInfo>(async () =>
            {
                App.Logger().Trace(
                    $"Get RehearsalMix {nameof(StemFileInfo)}" +
                    $"[{nameof(stemID)}:{stemID}, " +
                    $"{nameof(rehearsalMixKeyID)}:{rehearsalMixKeyID}, " +
                    $"{nameof(mixType)}:{mixType}, " +
                    $"{nameof(isCustomArrangement)}:{isCustomArrangement}, " +
                    $"{nameof(isPreview)}:{isPreview}] from repository");

                var connection = await GetConnectionAsync(context);

                // mixType is bound through the ? placeholder passed to QueryAsync, while the
                // numeric and flag values are written into the text. HasGuide is the inverse of
                // isCustomArrangement, so a custom arrangement matches rows with HasGuide = 0, and
                // IsPreview maps true to 1 and false to 0.
                var query = $@"SELECT * FROM {nameof(RehearsalMixStemFileInfoBlob)}
								WHERE {nameof(RehearsalMixStemFileInfoBlob.StemID)} = {stemID}
								AND {nameof(RehearsalMixStemFileInfoBlob.RehearsalMixKeyID)} = {rehearsalMixKeyID}
								AND {nameof(RehearsalMixStemFileInfoBlob.MixType)} = ?
								AND {nameof(RehearsalMixStemFileInfoBlob.HasGuide)} = {(isCustomArrangement ? 0 : 1)}
								AND {nameof(RehearsalMixStemFileInfoBlob.IsPreview)} = {(isPreview ? 1 : 0)}";

                var blobs = await connection.QueryAsync<RehearsalMixStemFileInfoBlob>(query, mixType);

                return blobs?.FirstOrDefault()?.DeserializeObject<StemFileInfo>();
            }).ConfigureAwait(false);
        }

        public async Task<IEnumerable<StemFileInfo>> GetAllAsync(int songID, int localKeyID, bool isCustomArrangement, bool isPreview, ContextType context)
        {
            return await AttemptAndRetry<StemFileInfo[]>(async () =>
            {
                App.Logger().Trace(
                    $"Get RehearsalMix {nameof(StemFileInfo)}s " +
                    $"for {nameof(songID)}:{songID}, " +
                    $"{nameof(localKeyID)}:{localKeyID}, " +
                    $"{nameof(isCustomArrangement)}:{isCustomArrangement}, " +
                    $"{nameof(isPreview)}:{isPreview}] from repository");

                var connection = await GetConnectionAsync(context);

                // Uses the same flag mapping as GetAsync, but filters by song and local key
                // instead of stem and mix key, and has no mix type condition.
                var query = $@"SELECT * FROM {nameof(RehearsalMixStemFileInfoBlob)}
								WHERE {nameof(RehearsalMixStemFileInfoBlob.SongID)} = {songID}
								AND {nameof(RehearsalMixStemFileInfoBlob.LocalKeyID)} = {localKeyID}
								AND {nameof(RehearsalMixStemFileInfoBlob.HasGuide)} = {(isCustomArrangement ? 0 : 1)}
								AND {nameof(RehearsalMixStemFileInfoBlob.IsPreview)} = {(isPreview ? 1 : 0)}";

                var blobs = await connection.QueryAsync<RehearsalMixStemFileInfoBlob>(query);

                // Returns an empty array when no rows match.
                return blobs.Select(x => x.DeserializeObject<StemFileInfo>()).ToArray();
            }).ConfigureAwait(false);
        }


        public async Task DeleteJSFilesAsync()
        {
            // The connection is obtained before the try, so a failure to open the application
            // connection reaches the caller instead of being logged.
            var connection = await GetConnectionAsync(ContextType.Application);

            var query = $"DROP TABLE RehearsalMixFileBlob";

            try
            {
                // If the DROP fails, for instance because the table is already gone, the vacuum is
                // skipped and the error is only logged.
                await connection.ExecuteAsync(query);

                // Clean up
                await connection.ExecuteAsync($"vacuum");

            }
            catch (Exception ex)
            {
              App.Logger().Error(ex, "Failed to delete JS RMix Files.");
            }
        }
    }
}
