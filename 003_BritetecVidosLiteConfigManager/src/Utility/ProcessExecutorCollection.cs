/*
 * Keeps a static list of ProcessExecutor objects from the moment they are added until each one
 * reports finished or failed, then unhooks its handlers and drops it. Both Add overloads subscribe
 * and insert under a lock on the list itself. The event handlers take the same lock, since exits
 * can be raised on other threads. Adding starts nothing, so the caller still calls Start on the
 * returned executor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ProcessExecutorCollection
    {
        #region Methods
        public static ProcessExecutor Add(ProcessExecutor processExecutor)
        {
            lock (m_processExecutor)
            {
                // Adding the same executor twice subscribes twice and lists it twice; each handler
                // call then removes one subscription pair and one entry.
                processExecutor.finished += ProcessExecutorFinished;
                processExecutor.failed += ProcessExecutorFailed;
                m_processExecutor.Add(processExecutor);
            }
            return processExecutor;
        }

        public static ProcessExecutor Add(Process process)
        {
            ProcessExecutor pe = null;
            lock (m_processExecutor)
            {
                pe = new ProcessExecutor(process);
                pe.finished += ProcessExecutorFinished;
                pe.failed += ProcessExecutorFailed;
                m_processExecutor.Add(pe);
            }
            return pe;
        }

        private static void DisconnectProcessExecutorEvents(ProcessExecutor pe)
        {
            pe.finished -= ProcessExecutorFinished;
            pe.failed -= ProcessExecutorFailed;
        }

        private static void ProcessExecutorFinished(ProcessExecutor pe)
        {
            lock (m_processExecutor)
            {
                DisconnectProcessExecutorEvents(pe);
                if (m_processExecutor.Contains(pe))
                {
                    m_processExecutor.Remove(pe);
                }
            }
        }

        private static void ProcessExecutorFailed(ProcessExecutor pe, string msg)
        {
            lock (m_processExecutor)
            {
                // Failures are also written to the Output destination of OutputDialog while the
                // lock is held.
                OutputDialog.AppendText("ProcessExecutorCollection.ProcessExecutorFailed: " + msg, OutputDialog.DestinationEn.Output);
                DisconnectProcessExecutorEvents(pe);
                if (m_processExecutor.Contains(pe))
                {
                    m_processExecutor.Remove(pe);
                }
            }
        }

        #endregion
        #region Attributen
        private static List<ProcessExecutor> m_processExecutor = new List<ProcessExecutor>();
        #endregion
    }
}
