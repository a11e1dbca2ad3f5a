// Stand-in for Dapper.Logging: connections that hand every call on to the real connection and log opens, closes and commands to an ILogger.
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Dapper.Logging.Configuration;
using Microsoft.Extensions.Logging;

namespace Dapper.Logging.Configuration
{
    public class DbLoggingConfigurationBuilder
    {
        public LogLevel LogLevel { get; set; } = LogLevel.Information;
        public bool LogSensitiveData { get; set; }
    }
}

namespace Dapper.Logging
{
    public interface IDbConnectionFactory
    {
        DbConnection CreateConnection();
    }

    /// <summary>Creates logging connections around the connections of the given factory.</summary>
    public class ContextlessLoggingFactory : IDbConnectionFactory
    {
        private readonly ILogger m_logger;
        private readonly DbLoggingConfigurationBuilder m_config;
        private readonly Func<DbConnection> m_factory;

        public ContextlessLoggingFactory(ILogger<IDbConnectionFactory> logger, DbLoggingConfigurationBuilder config, Func<DbConnection> factory)
        {
            m_logger = logger;
            m_config = config ?? new DbLoggingConfigurationBuilder();
            m_factory = factory;
        }

        public DbConnection CreateConnection()
        {
            return new LoggingDbConnection(m_factory(), m_logger, m_config);
        }
    }

    internal class LoggingDbConnection : DbConnection
    {
        private readonly ILogger m_logger;
        private readonly DbLoggingConfigurationBuilder m_config;

        public LoggingDbConnection(DbConnection inner, ILogger logger, DbLoggingConfigurationBuilder config)
        {
            Inner = inner;
            m_logger = logger;
            m_config = config;
        }

        public DbConnection Inner { get; }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Open()
        {
            Inner.Open();
            Log("Dapper connection: open");
        }

        public override void Close()
        {
            Inner.Close();
            Log("Dapper connection: close");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new LoggingDbCommand(Inner.CreateCommand(), this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }

        internal void Log(string message)
        {
            m_logger.Log(m_config.LogLevel, default(EventId), message, null, (s, e) => s);
        }

        internal void LogCommand(DbCommand command, long elapsedMs)
        {
            string parameters = m_config.LogSensitiveData
                ? string.Join(", ", command.Parameters.Cast<DbParameter>().Select(p => p.ParameterName + "=" + Convert.ToString(p.Value)))
                : "?";
            Log($"Dapper query: {command.CommandText} with parameters [{parameters}] in {elapsedMs} ms");
        }
    }

    internal class LoggingDbCommand : DbCommand
    {
        private readonly DbCommand m_inner;
        private LoggingDbConnection m_connection;

        public LoggingDbCommand(DbCommand inner, LoggingDbConnection connection)
        {
            m_inner = inner;
            m_connection = connection;
        }

        public override string CommandText { get => m_inner.CommandText; set => m_inner.CommandText = value; }
        public override int CommandTimeout { get => m_inner.CommandTimeout; set => m_inner.CommandTimeout = value; }
        public override CommandType CommandType { get => m_inner.CommandType; set => m_inner.CommandType = value; }
        public override bool DesignTimeVisible { get => m_inner.DesignTimeVisible; set => m_inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => m_inner.UpdatedRowSource; set => m_inner.UpdatedRowSource = value; }

        protected override DbConnection DbConnection
        {
            get => m_connection;
            set
            {
                m_connection = value as LoggingDbConnection;
                m_inner.Connection = m_connection != null ? m_connection.Inner : value;
            }
        }

        protected override DbParameterCollection DbParameterCollection => m_inner.Parameters;

        protected override DbTransaction DbTransaction { get => m_inner.Transaction; set => m_inner.Transaction = value; }

        public override void Cancel() => m_inner.Cancel();
        public override void Prepare() => m_inner.Prepare();
        protected override DbParameter CreateDbParameter() => m_inner.CreateParameter();

        public override int ExecuteNonQuery() => Run(() => m_inner.ExecuteNonQuery());
        public override object ExecuteScalar() => Run(() => m_inner.ExecuteScalar());
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(() => m_inner.ExecuteReader(behavior));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_inner.Dispose();
            base.Dispose(disposing);
        }

        private T Run<T>(Func<T> action)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                return action();
            }
            finally
            {
                m_connection?.LogCommand(m_inner, watch.ElapsedMilliseconds);
            }
        }
    }
}
