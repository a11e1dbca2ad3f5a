/*
 * Broadcasts progress through one static event to any subscriber; StartApp events advance a shared
 * counter, while other types pass their progress through.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ProgressManager
    {
        #region Variables
        private static string m_lastMessage;
        private static int m_startAppProgress = 0;
        private static int m_startAppProgressStep = 5; 
        #endregion

        public delegate void ProgressChangedEvent(ProgressManagerEventType type, int progress, string message);
        public static event ProgressChangedEvent progressChanged;

        public ProgressManager() { }



        /// <summary>
        /// Each StartApp call adds 5 and reports the new total, giving 5, 10, 15 from a fresh
        /// start. A null message repeats the last StartApp message, and other types report progress
        /// 0.
        /// </summary>
        public static void SendProgressEvent(ProgressManagerEventType type, string message = null)
        {
            int progress = 0;

            if (type == ProgressManagerEventType.StartApp)
            {
                m_startAppProgress += m_startAppProgressStep;
                progress = m_startAppProgress;

                if (message == null)
                    message = m_lastMessage;
                else
                    m_lastMessage = message;
            }

            if (progressChanged != null)
                progressChanged(type, progress, message);
        }

        public static void SendProgressEvent(ProgressManagerEventType type, int progress, string message)
        {
            int Progress = progress;

            if (type == ProgressManagerEventType.StartApp)
            {
                // Sets the StartApp counter outright, so after 40 the next automatic step reports
                // 45; this overload does not update the remembered message.
                m_startAppProgress = progress;
                Progress = m_startAppProgress;
            }

            if (progressChanged != null)
                progressChanged(type, Progress, message);
        }
    }
}
