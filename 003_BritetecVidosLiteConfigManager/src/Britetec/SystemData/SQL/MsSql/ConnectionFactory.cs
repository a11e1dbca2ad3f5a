/*
 * Opens a SQL Server connection wrapper for a connection string and first makes sure the target
 * database exists. `Connection` takes the database name from a "Database=" or "Initial Catalog="
 * item and builds `Queries` with it. It then loads the embedded scripts. If a database-creation
 * script set is present, it checks the server's database list on a connection that names no
 * database. When the database is missing, it asks `SystemDataSql.AskCreateDB` and then either
 * throws or runs the creation batches. Finally it returns a `DbAccess`, with a Dapper logging
 * factory when database logging is on, whose nested `Logger` filters out noisy statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Dapper;
using Dapper.Logging;
using Microsoft.Extensions.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Linq;

namespace Britetec.SystemData.SQL.MsSql
{
    class ConnectionFactory
    {
        private const String dbConfig = "Database=";
        private const String dbInitCatalog = "Initial Catalog=";

        public static DbAccess Connection(string connectionString)
        {
            // Items are matched with a case-sensitive StartsWith, so "Server=s;Database=cm" yields
            // "cm". With neither item, `databaseName` stays null and `Queries` falls back to its
            // default name.
            string[] connItems = connectionString.Split(";".ToCharArray());
            string databaseName = connItems.FirstOrDefault(i => i.StartsWith(dbConfig));
            if(!String.IsNullOrEmpty(databaseName))
            {
                databaseName = databaseName.Substring(dbConfig.Length);
            }
            else
            {
                databaseName = connItems.FirstOrDefault(i => i.StartsWith(dbInitCatalog));
                if (!String.IsNullOrEmpty(databaseName))
                {
                    databaseName = databaseName.Substring(dbInitCatalog.Length);
                }
            }
            Queries queries = new Queries(databaseName);

            var scripts = queries.CreateQueries();

            // Only a script set stored under the 0xFF version key triggers the existence check;
            // without one, no server-level connection is opened here.
            if(scripts.TryGetValue(Queries.CreateDBVersion, out var createDB))
            {
                // Both database items are removed so the check connection opens against the
                // server's default database, which works even when the target database does not
                // exist yet.
                IEnumerable<String> conStrItems = connItems.Where(i => !i.StartsWith(dbConfig));
                conStrItems = conStrItems.Where(i => !i.StartsWith(dbInitCatalog));
                String conStr = String.Join(";", conStrItems);
                using (SqlConnection connCheckDB = new SqlConnection(conStr))
                {
                    connCheckDB.Open();
                    // `countDB` counts matching rows in master.sys.databases, so 0 means the
                    // database is absent.
                    var read = connCheckDB.QuerySingle<Int32>(queries.countDB, new { dbName = databaseName });
                    if(read == 0)
                    {
                        if (!SystemDataSql.AskCreateDB(databaseName))
                        {
                            throw new Exception(String.Format(SystemDataSql.DatabaseDoesNotExist, databaseName));
                        }
                        else
                        {
                            // Each element is one batch already split on GO, so the batches run
                            // one by one on the server-level connection.
                            foreach (var item in createDB)
                                connCheckDB.Execute(item);
                        }
                    }
                }
            }

            // When the string named no database, the resolved name from `queries.Database` (the
            // default when none was given) is appended, so the returned connection targets the
            // database that was checked or created.
            if (!(connectionString.Contains(dbConfig) || connectionString.Contains(dbInitCatalog)))
            {
                var conStrList = connItems.ToList();
                conStrList.Add(dbConfig + queries.Database);
                connectionString = String.Join(";", conStrList);
            }

            // Bitwise test against the active logging flags: without the Database category, a
            // plain unlogged SqlConnection is returned.
            if ((CmLog.Active & LoggingCategory.Database) == 0)
            {
                return new DbAccess(new SqlConnection(connectionString), queries);
            }
            else
            {

                // The factory builds the SqlConnection through the lambda and routes Dapper's log
                // messages through the nested `Logger`.
                var contextlessFactory = new ContextlessLoggingFactory(
                    new Logger(),
                    new Dapper.Logging.Configuration.DbLoggingConfigurationBuilder()
                    {
                        LogLevel = LogLevel.Information,
                        LogSensitiveData = true
                    },
                    () => new SqlConnection(connectionString)
                );

                return new DbAccess(contextlessFactory.CreateConnection(), queries);
            }

        }
        /// <summary>
        /// Accepts Information, Warning, Error and Critical messages and forwards them to `CmLog`
        /// under the Database category. While the three flags are false, it drops position updates,
        /// change-tracking reads and Dapper connection messages.
        /// </summary>
        private class Logger : ILogger<IDbConnectionFactory>
        {
            bool logSorting = false;
            bool logChanges = false;
            bool logConnection = false;
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => logLevel switch {LogLevel.Information => true,LogLevel.Warning => true,LogLevel.Error => true,LogLevel.Critical => true, _ => false};
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // The formatted text is matched by substring, so any statement containing these
                // fragments is filtered, not just the queries defined in `Queries`.
                var log = formatter(state, exception);
                if(log.Contains("SET [position]") && !logSorting)
                {
                    return;
                }
                if(log.Contains("FROM CHANGETABLE") || log.Contains("FROM CHANGE_TRACKING_CURRENT_VERSION"))
                {
                    if (!logChanges)
                        return;
                }
                if (log.Contains("Dapper connection") && !logConnection)
                {
                    return;
                }
                CmLog.Log(LoggingCategory.Database, log);
            }
        }
    }
}
