/*
 * Describes the outcome of running a generated method: a Status fixed at construction, a Details
 * reason that can be changed later, and an optional exception message. The one-argument
 * constructor leaves Details at None, the enum's default value, and leaves the message null.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public class ExecuteGeneratedMethodResult
    {
        public enum DetailsEn
        {
            None,
            MethodNotFound,
            InvalidArgumentException,
            TargetInvocationException,
            AbortSave,
            ConfigServiceException,
        };
        public enum StatusEn
        {
            Running,
            Done,
            Failed,
            Aborted,
        };
        private StatusEn m_status;
        public StatusEn Status { get { return m_status; } }
        private DetailsEn m_details;
        public DetailsEn Details { get { return m_details; } set { m_details = value; } }
        public string ExceptionMessage;

        public ExecuteGeneratedMethodResult(StatusEn status)
        {
            m_status = status;
        }

        public ExecuteGeneratedMethodResult(StatusEn status, DetailsEn details, string message = null)
        {
            m_status = status;
            m_details = details;
            ExceptionMessage = message;
        }
    }
}
