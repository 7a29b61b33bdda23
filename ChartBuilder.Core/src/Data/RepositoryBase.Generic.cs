/*
 * Generic base for repositories that keep items of type T as serialized rows of blob type B in a
 * SQLite database chosen by context. Each operation first checks that the account is authenticated
 * or that the context is Application. It then opens a connection that creates or migrates B's
 * table. Reads deserialize every row with the optional serializer settings. Deletes clear the
 * table and then compact the file.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Enum;
using Chordinator.Core;
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using Xamarin.Essentials;
using Plugin.InAppBilling;
using Newtonsoft.Json;

namespace ChartBuilder.Core.Data
{
    /// <summary>
    /// B needs a parameterless constructor so SQLite can create rows when reading and subclasses
    /// can create blobs before initializing them.
    /// </summary>
    public abstract class RepositoryBase<T, B> : RepositoryBase 
        where T : new() 
        where B : class, IBlob, new()
    {
        protected RepositoryBase(IAccountProvider accountProvider) : base(accountProvider) {}
        /// <summary>
        /// With the other constructor, SerializerSettings stays null and is passed to
        /// DeserializeObject as is.
        /// </summary>
        protected RepositoryBase(IAccountProvider accountProvider, JsonSerializerSettings serializerSettings) : base(accountProvider)
        {
            SerializerSettings = serializerSettings;
        }

        protected JsonSerializerSettings SerializerSettings { get; }

        /// <summary>
        /// Builds a new connection object on each call and takes its underlying locked connection.
        /// BusyTimeout is read as milliseconds.
        /// </summary>
        protected SQLiteConnectionWithLock GetConnection(ContextType context)
        {
            var dbPath = GetUserDbPath(context);
            var connection = new SQLiteAsyncConnection(dbPath, false).GetConnection();
            connection.BusyTimeout = TimeSpan.FromMilliseconds(BusyTimeout);
            // The lock is held while the table is created or migrated, so table setup does not
            // interleave with other work on that connection.
            using (connection.Lock())
            {
                connection.CreateTableOrMigrate<B>();
            }
            return connection;
        }

        /// <summary>
        /// Creates or migrates B's table on every call before returning, so callers never query a
        /// table that does not exist yet.
        /// </summary>
        protected async Task<SQLiteAsyncConnection> GetConnectionAsync(ContextType context)
        {
            var dbPath = GetUserDbPath(context);
            var asyncConnection = new SQLiteAsyncConnection(dbPath, false);
            await asyncConnection.CreateTableOrMigrateAsync<B>();
            return asyncConnection;
        }

        /// <summary>
        /// Returns an empty list, never null, when the context is not valid. Otherwise it loads
        /// every row of B and deserializes each one into T.
        /// </summary>
        public virtual async Task<List<T>> GetAllAsync(ContextType context)
        {
            var items = new List<T>();
            if (!IsAccountContextValid(context))
            {
                return items;
            }
            var blobs = await (await GetConnectionAsync(context)).Table<B>().ToListAsync();
            blobs.ForEach(o => items.Add(o.DeserializeObject<T>(SerializerSettings)));
            return items;
        }

        /// <summary>
        /// StartNew returns a nested task; Unwrap yields the inner one, so the await waits for the
        /// delete to finish rather than just start. The deleted-row count is dropped, and any
        /// exception is logged rather than thrown.
        /// </summary>
        public virtual async Task DeleteAllAsync(ContextType context) =>
            await WithExceptionHandlingAsync(async () => await Task.Factory.StartNew(async () =>
            {
                if (!IsAccountContextValid(context))
                {
                    return 0;
                }
                var connection = (await GetConnectionAsync(context)).GetConnection();
                using (connection.Lock())
                {
                    var count = connection.DeleteAll<B>();
                    try
                    {
                        // Vacuum rebuilds the database file to release space freed by the delete.
                        // A failure here is only logged, so the deletion still stands.
                        connection.Execute("vacuum");
                    }
                    catch (Exception ex)
                    {
                        App.Logger().Error(ex, "Failed to vacuum sqlite db");
                    }
                    return count;
                }
            }).Unwrap());


        /// <summary>
        /// Awaits the delegate and logs any exception instead of rethrowing, so failures inside
        /// func do not reach the caller.
        /// </summary>
        protected async Task WithExceptionHandlingAsync(Func<Task> func)
        {
            try
            {
                await func.Invoke();
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Exception occurred.");
            }
        }

        /// <summary>
        /// Application-context data can be reached while signed out. Every other context requires
        /// an authenticated account.
        /// </summary>
        protected bool IsAccountContextValid(ContextType context)
        {
            return _accountProvider.IsAuthenticated || context == ContextType.Application;
        }
    }
}
