/*
 * Adds a library-filtered read for Pdf records stored as PdfBlob rows. The query always runs
 * against the Account context, is wrapped in the base retry helper with 3 passed as its count, and
 * maps each row back to a Pdf by deserializing the blob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using Microsoft.AppCenter.Analytics;
using ChartBuilder.Core.Utility;
using SQLite;
using NLog;
using NLog.Fluent;

namespace ChartBuilder.Core.Data
{
    public class PdfRepository : Repository<Pdf, PdfBlob>, IPdfRepository
    {
        public PdfRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }

        public async Task<IEnumerable<Pdf>> GetAllAsync(int libraryID)
        {
            return await AttemptAndRetry(async () =>
            {
                App.Logger().Trace($"Get PdfCharts from repository for libraryID: {libraryID}");
                // Table and column names follow the PdfBlob class through nameof; the library
                // filter is the integer argument.
                var sql = $"SELECT * FROM {nameof(PdfBlob)} WHERE {nameof(PdfBlob.LibraryID)} = {libraryID}";
                var connection = await GetConnectionAsync(ContextType.Account).ConfigureAwait(false);
                return (await connection.QueryAsync<PdfBlob>(sql).ConfigureAwait(false))
                        .Select(p => p.DeserializeObject<Pdf>())
                        .ToList();
            }, 3).ConfigureAwait(false);
        }
    }
}
