using System;
using System.IO;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Logging
{
  public class LogWriter
  {
    private TextWriter m_logFile;
    private bool m_debugLogFileOpenError;
    private bool m_closed;
    private object m_lock = new(); // synchronizing object for accessing m_logFile

    public LogWriter(string fileName)
    {
      try
      {
        // Opened in append mode, so entries from earlier runs are kept; each line is flushed, so
        // the file can be viewed and watched while the program runs.
        m_logFile = TextWriter.Synchronized(
          new StreamWriter(fileName, true, Encoding.UTF8) { AutoFlush = true });
      }
      catch (Exception ex)
      {
        CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.DebugError, "LogWriter: " + ex.Message);
        // Set once and never cleared, so a failed open is reported a single time and later
        // messages are dropped.
        m_debugLogFileOpenError = true;
      }
    }

    public void Log(string msg)
    {
      if (m_debugLogFileOpenError || m_closed)
        return;
      lock (m_lock)
      {
        if (m_logFile == null)
          return;
        m_logFile.WriteLine(msg);
      }
    }

    public void Close()
    {
      // Set before taking the lock so new writes stop at once; close errors are swallowed.
      m_closed = true;
      try
      {
        lock (m_lock)
        {
          if (m_logFile == null)
            return;
          m_logFile.Flush();
          m_logFile.Close();
          m_logFile = null;
        }
      }
      catch
      {
      }
    }
  }
}
