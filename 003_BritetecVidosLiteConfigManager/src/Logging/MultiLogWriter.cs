/*
 * Sends each message to a per-destination LogWriter that appends to "<name>.log" in a directory
 * created at construction, creating and caching writers on first use. Stop closes and discards
 * every writer; after Start, later messages reopen their files in append mode.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;

namespace Britetec.VidosLite.ConfigManager.Logging;

public class MultiLogWriter
{
  private bool m_logPathAvailable;
  private string m_path = "";
  private Dictionary<string, LogWriter> m_logWriterByDest = new Dictionary<string, LogWriter>();
  private bool m_enabled = true;

  public MultiLogWriter(string path)
  {
    m_path = path;
    m_logPathAvailable = PathFileTools.CreateDirectory(m_path, false);
  }

  public void Log(string fileName, string msg)
  {
    if (!m_logPathAvailable || !m_enabled)
      return;
    // Colons are not allowed in Windows file names, so "cam:1" logs to "cam_1.log".
    fileName = fileName.Replace(':', '_');
    LogWriter logWriter = null;
    lock (this)
    {
      if (!m_logWriterByDest.TryGetValue(fileName, out logWriter))
      {
        logWriter = new LogWriter(m_path + "\\" + fileName + ".log");
        m_logWriterByDest.Add(fileName, logWriter);
      }
    }

    logWriter.Log(msg);
  }

  public void Start()
  {
    m_enabled = true;
  }

  public void Stop()
  {
    // Disabled first so new Log calls return early instead of creating writers while existing ones
    // close.
    m_enabled = false;
    lock (this)
    {
      foreach (var kvp in m_logWriterByDest)
        kvp.Value.Close();
    }
    m_logWriterByDest.Clear();
  }
}
