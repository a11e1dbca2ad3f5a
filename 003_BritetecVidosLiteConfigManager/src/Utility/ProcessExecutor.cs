/*
 * Wraps a Process so that its output is forwarded and its end is reported through events. When
 * UseShellExecute is off, the constructor redirects stdout and stderr. Each non-empty line then
 * goes to the log or to the ConfigXmlLibBuilderDialog text, depending on Output as it stands when
 * the line arrives. On exit the executor tears down either at once or after
 * ProcessExitedTimerInterval milliseconds: it unhooks its handlers, closes the process and raises
 * finished. A failed Start raises failed instead, with the exception message, so Output and the
 * interval belong set before Start.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ProcessExecutor
    {
        /// <summary>
        /// The field behind Output starts at 0, so a new executor sends its lines to CmLog until
        /// told otherwise.
        /// </summary>
        public enum OutputEn
        {
            CmLog = 0,
            ConfigXmlLibBuilderDialog = 1
        }

        public enum MsgEn
        {
            StandardOutput = 0,
            StandardError = 1
        }

        public delegate void FinishedEvent(ProcessExecutor pe);

        public delegate void FailedEvent(ProcessExecutor pe, string msg);


        // Constructor
        public ProcessExecutor(Process process)
        {
            m_process = process;
            // Without this the Exited event is never raised, so no teardown or finished event
            // would follow.
            m_process.EnableRaisingEvents = true;
            // Redirection requires UseShellExecute to be false, and the choice is taken here from
            // StartInfo, so it must be set before this constructor runs.
            if (!m_process.StartInfo.UseShellExecute)
            {
                m_process.StartInfo.RedirectStandardOutput = true;
                m_process.StartInfo.RedirectStandardError = true;
                m_process.OutputDataReceived += ProcessOutputDataReceived;
                m_process.ErrorDataReceived += ProcessErrorDataReceived;
            }

            m_process.Exited += ProcessExited;

        }


        public Process Process
        {
            get => m_process;
            set => m_process = value;
        }

        public OutputEn Output
        {
            get => m_output;
            set => m_output = value;
        }


        public event FinishedEvent finished;
        public event FailedEvent failed;

        public void Start()
        {
            try
            {
                m_process.Start();
                if (!m_process.StartInfo.UseShellExecute)
                {
                    // Asynchronous reading can only begin after Start; the lines then arrive on
                    // other threads, not on the caller's.
                    m_process.BeginOutputReadLine();
                    m_process.BeginErrorReadLine();
                }
            }
            catch (Exception e)
            {
                // Start errors such as a missing executable end here, and finished is then never
                // raised.
                if (failed != null)
                    failed(this, e.Message);
            }
        }

        private void FinishProcessExited()
        {
            m_process.Exited -= ProcessExited;
            if (!m_process.StartInfo.UseShellExecute)
            {
                m_process.OutputDataReceived -= ProcessOutputDataReceived;
                m_process.ErrorDataReceived -= ProcessErrorDataReceived;
            }
            // After Close the exit code and other process data can no longer be read, so finished
            // handlers receive a closed process.
            m_process.Close();
            if (finished != null)
                finished(this);

        }

        #region EventWrappers

        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null line marks the end of the stream and is skipped together with empty lines.
            if (e.Data == null || e.Data.Length <= 0) return;
            switch (m_output)
            {
                case OutputEn.CmLog:
                    CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Info, e.Data);
                    break;
                case OutputEn.ConfigXmlLibBuilderDialog:
                    ConfigXmlLibBuilderDialog.OutputAppendTextLine(e.Data);
                    break;
            }
        }

        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null || e.Data.Length <= 0) return;
            switch (m_output)
            {
                case OutputEn.CmLog:
                    // Standard error lines go to the same places as standard output and are logged
                    // at Info level.
                    CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Info, e.Data);
                    break;
                case OutputEn.ConfigXmlLibBuilderDialog:
                    ConfigXmlLibBuilderDialog.OutputAppendTextLine(e.Data);
                    break;
            }

        }

        private void ProcessExited(object sender, EventArgs e)
        {
            // A positive interval defers teardown so that output lines arriving after Exited still
            // reach their handlers; zero or a negative value tears down at once.
            if (m_processExitedTimerInterval > 0)
            {
                m_processExitedTimer = new Timer(m_processExitedTimerInterval);
                m_processExitedTimer.Elapsed += ProcessExitedTimerEvent;
                m_processExitedTimer.Start();
            }
            else
            {
                FinishProcessExited();
            }
        }

        private void ProcessExitedTimerEvent(Object source, ElapsedEventArgs e)
        {
            // System.Timers.Timer repeats by default, so disabling it limits teardown to one run.
            m_processExitedTimer.Enabled = false;
            FinishProcessExited();
        }


        #endregion


        #region Properties
        public int ProcessExitedTimerInterval
        {
            get => m_processExitedTimerInterval;
            set => m_processExitedTimerInterval = value;
        }
        #endregion

        #region Attributes
        private Process m_process;
        private OutputEn m_output;
        private Timer m_processExitedTimer;
        private int m_processExitedTimerInterval;
        #endregion
    }
}
