using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core;
using SQLite;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// Provides full table migration capabilities in addition to native SQLite table migration. Logs any 
    /// migration errors that occur.
    /// </summary>
    public static class SqliteExtensions
    {

        /// <summary>
        /// Creates a table in the database if it does not exist. if the table exists, calls migration
        /// </summary>
        /// <returns>The table or migrate.</returns>
        /// <param name="connection">Connection.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static CreateTableResult CreateTableOrMigrate<T>(this SQLiteConnectionWithLock connection)
        {
            if (!connection.TableExists<T>())
            {
                return connection.CreateTable<T>();
            }
            else
            {
                connection.MigrateTable<T>();
                return CreateTableResult.Migrated;
            }
        }

        /// <summary>
        /// Async method to create a table in the database if it does not exist. If the table exists, calls migration
        /// </summary>
        /// <returns>The table or migrate.</returns>
        /// <param name="asyncConnection">Connection.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static async Task<CreateTableResult> CreateTableOrMigrateAsync<T>(this SQLiteAsyncConnection asyncConnection) where T : new()
        {
            if (!await asyncConnection.TableExistsAsync<T>())
            {
                return await asyncConnection.CreateTableAsync<T>();
            }
            else
            {
                await asyncConnection.MigrateTableAsync<T>();
                return await Task.FromResult(CreateTableResult.Migrated);
            }
        }

        static bool TableExists<T>(this SQLiteConnectionWithLock connection)
        {
            var tableName = connection.GetMapping<T>().TableName;
            var query = "SELECT COUNT(name) FROM sqlite_master WHERE type='table' AND name=?;";
            return connection.ExecuteScalar<int>(query, tableName) != default(int);
        }

        static async Task<bool> TableExistsAsync<T>(this SQLiteAsyncConnection asyncConnection) where T : new()
        {
            var mapping = await asyncConnection.GetMappingAsync<T>();
            var tableName = mapping.TableName;

            var query = "SELECT COUNT(name) FROM sqlite_master WHERE type='table' AND name=?;";
            return await asyncConnection.ExecuteScalarAsync<int>(query, tableName) != default(int);
        }

        static void MigrateTable<T>(this SQLiteConnectionWithLock connection)
        {
            var map = connection.GetMapping<T>();

            var existingCols = connection.GetTableInfo(map.TableName);

            var toBeAdded = new List<TableMapping.Column>();

            //See if any columns need to be added to the table
            foreach (var p in map.Columns)
            {
                var found = false;
                foreach (var c in existingCols)
                {
                    found = (string.Compare(p.Name, c.Name, StringComparison.OrdinalIgnoreCase) == 0);
                    if (found)
                        break;
                }
                if (!found)
                {
                    toBeAdded.Add(p);
                }
            }

            //Add any new columns
            try
            {
                foreach (var p in toBeAdded)
                {
                    var addColSql = "alter table \"" + map.TableName + "\" add column " + Orm.SqlDecl(p, false, false);
                    connection.Execute(addColSql);
                }
            }
            catch (Exception e)
            {
                //If we fail to migrate, we should drop the table and recreate it
                App.Logger().Error(e, $"Migrating table {map.TableName} failed due to {e.Message}");
                connection.DropTable<T>();
                connection.CreateTable<T>();
            }
        }

        static Task MigrateTableAsync<T>(this SQLiteAsyncConnection asyncConnection)
        {
            return Task.Factory.StartNew(() =>
            {
                var connection = asyncConnection.GetConnection();
                using (connection.Lock())
                {
                    connection.MigrateTable<T>();
                }
            });
        }
    }
}
