/*
 * Repository for a value kept at most once per type name, stored as a ValueBlob row keyed by that
 * name. Reads go through GetAllAsync and take the first row. Saves insert or replace that row, and
 * deletes clear the table. In a non-Application context while signed out, reads report nothing and
 * writes are ignored.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace ChartBuilder.Core.Data
{
    public class SingleValueRepository<T, B> : RepositoryBase<T, B>, ISingleValueRepository<T> 
        where T : new() 
        where B : ValueBlob<T>, new()
    {
        public SingleValueRepository(IAccountProvider accountProvider) : base(accountProvider) {}

        /// <summary>
        /// Same StartNew, Unwrap and logging pattern as DeleteAllAsync, but without the vacuum
        /// step.
        /// </summary>
        public async Task DeleteAsync(ContextType context) =>
            await WithExceptionHandlingAsync(async () => await Task.Factory.StartNew(async () =>
            {
                if (!IsAccountContextValid(context))
                {
                    return 0;
                }
                var connection = (await GetConnectionAsync(context)).GetConnection();
                using (connection.Lock())
                {
                    return connection.DeleteAll<B>();
                }
            }).Unwrap());

        public async Task<bool> ExistsAsync(ContextType context) =>
            IsAccountContextValid(context) && (await GetAllAsync(context)).Count > 0;

        /// <summary>
        /// Returns default(T), which is null for reference types, when the context is invalid or
        /// the table is empty.
        /// </summary>
        public async Task<T> GetAsync(ContextType context) =>
            IsAccountContextValid(context) ? (await GetAllAsync(context)).FirstOrDefault() : default(T);
        

        public async Task SaveAsync(T item, ContextType context)
        {
            if (!IsAccountContextValid(context))
            {
                return;
            }
            var blob = new B();
            blob.Initialize(item);
            // Because the key is the type name, this overwrites the existing row for that type. A
            // subclass of T has a different runtime name and so gets its own row.
            await (await GetConnectionAsync(context)).InsertOrReplaceAsync(blob);
        }
    }
}
