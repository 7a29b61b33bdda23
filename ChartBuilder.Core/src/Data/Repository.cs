/*
 * Generic SQLite repository that stores each domain item T as a blob row B keyed by the item's
 * integer ID, with one database per ContextType. Each public method first checks that the account
 * context is valid; if it is not, the method returns false, default, an empty list or nothing
 * without touching the database. Database work runs inside AttemptAndRetry, so SQLiteExceptions
 * are retried with growing delays, and the delete methods are also wrapped in
 * WithExceptionHandlingAsync. Writes convert items through B.Initialize, and reads convert rows
 * back through DeserializeObject using SerializerSettings.
 */
using ChartBuilder.Core.Interfaces;
using Newtonsoft.Json;
using Polly;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using static ChartBuilder.Core.Utility.BlobExtensions;
using static ChartBuilder.Core.Utility.StringExtensions;

namespace ChartBuilder.Core.Data
{
    using Blobs;
    using Enum;

    public class Repository<T, B> : RepositoryBase<T, B>, IRepository<T>
        where T : IIdentity<int>, new()
        where B : IdentityBlob<int, T>, new()
    {
        public Repository(IAccountProvider accountProvider) : base(accountProvider) { }

        public Repository(IAccountProvider accountProvider, JsonSerializerSettings serializerSettings) : base(accountProvider, serializerSettings) { }

        public virtual async Task<bool> ExistsAsync(int id, ContextType context)
        {
            if (!IsAccountContextValid(context))
            {
                return false;
            }

            return await AttemptAndRetry(async () =>
            {
                var connection = await GetConnectionAsync(context);
                var query = $"SELECT * FROM {typeof(B).Name} WHERE ID = {id}";
                var result = await connection.QueryAsync<B>(query);
                // True when at least one row with this ID comes back.
                return result != null && result.Count > 0;
            }).ConfigureAwait(false);
        }

        public virtual async Task SaveAsync(T item, ContextType context)
        {
            if (!IsAccountContextValid(context))
            {
                return;
            }

            await AttemptAndRetry(async () =>
            {
                App.Logger().Trace($"Save {typeof(T).Name}[{item.ID}] to repository");

                var blob = new B();
                blob.Initialize(item);

                var connection = await GetConnectionAsync(context);
                // Insert-or-replace makes this an upsert on the primary key, so saving an item
                // whose ID already exists overwrites its row.
                await connection.InsertOrReplaceAsync(blob);
            }).ConfigureAwait(false);
        }

        public virtual async Task SaveAsync(List<T> items, ContextType context)
        {
            if (!IsAccountContextValid(context))
            {
                return;
            }

            await AttemptAndRetry(async () =>
            {
                App.Logger().Trace($"Save collection of {typeof(T).Name} to repository");
                var blobs = new List<B>();

                // All blobs are built before the connection is taken, so serialization work stays
                // outside the lock and the transaction.
                items.ForEach(i =>
                {
                    var blob = new B();
                    blob.Initialize(i);
                    blobs.Add(blob);
                });

                await Task.Run(async () =>
                {
                    var connection = await GetConnectionAsync(context);
                    var con = connection.GetConnection();

                    // Locking the underlying synchronous connection keeps other callers that share
                    // it from interleaving statements with this transaction. RunInTransaction
                    // commits all rows together or rolls back on an exception, which the retry
                    // policy then sees and may answer by rerunning the whole batch.
                    using (con.Lock())
                    {
                        con.RunInTransaction(() =>
                        {
                            foreach (var blob in blobs)
                            {
                                con.InsertOrReplace(blob);
                            }
                        });
                    }
                });
            }).ConfigureAwait(false);
        }

        public virtual async Task<T> GetAsync(int id, ContextType context)
        {
            if (!IsAccountContextValid(context))
            {
                return default;
            }

            return await AttemptAndRetry(async () =>
            {
                App.Logger().Trace($"Get {typeof(T).Name}[{id}] from repository [{context}]");

                var connection = await GetConnectionAsync(context);
                // FindAsync looks up the row by primary key and yields null when no row has this
                // ID.
                var blob = await connection.FindAsync<B>(id);

                return blob.DeserializeObject<T>(SerializerSettings);
            }).ConfigureAwait(false);
        }

        public virtual async Task<List<T>> GetAsync(IEnumerable<int> ids, ContextType context)
        {
            var items = new List<T>();

            if (!IsAccountContextValid(context))
            {
                return items;
            }

            return await AttemptAndRetry(async () =>
            {
                var stringIDs = ids.ToCommaSeparatedList();

                var connection = await GetConnectionAsync(context);

                // ToCommaSeparatedList joins the IDs into the IN list. IDs with no row are simply
                // missing from the result rather than reported.
                var query = $"SELECT * FROM {typeof(B).Name} WHERE ID IN ({stringIDs})";

                var result = await connection.QueryAsync<B>(query);

                result.ForEach(ob => items.Add(ob.DeserializeObject<T>(SerializerSettings)));

                return items;
            }).ConfigureAwait(false);
        }

        public virtual async Task DeleteAsync(int id, ContextType context)
        {
            await WithExceptionHandlingAsync(async () =>
            {
                await AttemptAndRetry(async () =>
                {
                    // Here the context check sits inside the retry lambda, and it returns 0 so the
                    // lambda matches the Task<int> overload used for the deleted row count.
                    if (!IsAccountContextValid(context))
                    {
                        return 0;
                    }

                    App.Logger().Trace($"Delete {typeof(T).Name}[{id}] from repository");
                    var connection = (await GetConnectionAsync(context)).GetConnection();
                    using (connection.Lock())
                    {
                        // Deletes by primary key while holding the connection lock; a missing ID
                        // deletes nothing and returns 0.
                        return connection.Delete<B>(id);
                    }
                }).ConfigureAwait(false);
            });
        }

        public virtual async Task DeleteAsync(IEnumerable<int> ids, ContextType context)
        {
            if (!IsAccountContextValid(context))
            {
                return;
            }

            await WithExceptionHandlingAsync(async () =>
            {
                await AttemptAndRetry(async () =>
                {
                    var stringIDs = ids.ToCommaSeparatedList();
                    var connection = await GetConnectionAsync(context);
                    // Removes every listed ID in one statement; IDs with no row are ignored.
                    var query = $"DELETE FROM {typeof(B).Name} WHERE ID IN ({stringIDs})";
                    await connection.ExecuteAsync(query);
                }).ConfigureAwait(false);
            });
        }
    }
}
