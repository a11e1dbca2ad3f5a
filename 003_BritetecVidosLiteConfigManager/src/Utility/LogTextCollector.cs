/*
 * Collects log text appended from any thread and passes it to newText subscribers in batches about
 * once a second, optionally keeping only chunks that match a regular expression. A
 * System.Timers.Timer drives Flush, so subscribers are called on a timer thread. One lock object
 * guards both the buffer and the filter, and text is accepted only between Start and Stop.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LogTextCollector
    {
        public delegate void NewTextEvent(string text);
        public event NewTextEvent newText;

        StringBuilder m_logText = new StringBuilder();
        CLock m_lock = new CLock();
        System.Timers.Timer m_flushTimer = new System.Timers.Timer(1000);

        Regex m_regex;

        /// <summary>
        /// Empty text removes the filter; a pattern the Regex constructor rejects leaves the
        /// previous filter unchanged.
        /// </summary>
        public string RegexFilter
        {
            set
            {
                lock (m_lock)
                {
                    if (value.Length > 0)
                    {
                        try 
                        {
                            m_regex = new Regex(value);
                            return;
                        }
                        catch 
                        {
                            return;
                        }
                    }
                    m_regex = null;
                }
            }
        }

        public LogTextCollector()
        {
            m_flushTimer.Elapsed += new ElapsedEventHandler(FlushTimerEvent);
        }

        public void Start()
        {
            Clear();
            m_flushTimer.Start();
        }

        public void Stop()
        {
            // The timer stops first and the buffer is then cleared, so text not yet flushed is
            // discarded rather than delivered.
            m_flushTimer.Stop();
            Clear();
        }

        public void Clear()
        {
            lock (m_lock)
            {
                m_logText.Clear();
            }
        }

        public void AppendText(string text)
        {
            lock (m_lock)
            {
                // Text that arrives while the timer is stopped is dropped.
                if (!m_flushTimer.Enabled) return;

                if (m_regex != null)
                {
                    // The filter applies to each appended chunk as a whole; a chunk is kept if the
                    // pattern matches anywhere in it.
                    if (m_regex.Match(text).Success)
                    {
                        m_logText.Append(text);
                    }
                    return;
                }

                m_logText.Append(text);
            }
        }

        public void Flush()
        {
            lock (m_lock)
            {
                // Subscribers run while the lock is held, so other threads calling AppendText wait
                // until they return.
                if (m_logText.Length > 0 && newText != null)
                {
                    newText(m_logText.ToString());
                    m_logText.Clear();
                }
            }
        }

        private void FlushTimerEvent(object source, ElapsedEventArgs e)
        {
            Flush();
        }

        /// <summary>
        /// Empty class whose only instance serves as the lock object.
        /// </summary>
        public class CLock
        {
            public CLock()
            {
            }
        }
    }
}
