using System;
using Microsoft.Extensions.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// Hands the messages of a Microsoft.Extensions.Logging logger to CmLog. Warnings and errors
    /// always pass; lower levels only while the logger's category is active.
    /// </summary>
    public class CmLogger : ILogger
    {
        private readonly string m_name;
        private readonly LoggingCategory m_category;

        public CmLogger(string name, LoggingCategory category)
        {
            m_name = name;
            m_category = category;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel != LogLevel.None && (logLevel >= LogLevel.Warning || (CmLog.Active & m_category) != 0);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;
            string msg = formatter(state, exception);
            if (exception != null)
                msg += " " + exception.Message;
            LoggingType type = logLevel >= LogLevel.Error ? LoggingType.Error
                : logLevel == LogLevel.Warning ? LoggingType.Warning : LoggingType.Info;
            if (m_category == LoggingCategory.WebServer)
                CmLog.LogWebServer(m_name, type, msg);
            else
                CmLog.Log(type, m_name + ": " + msg);
        }
    }
}
