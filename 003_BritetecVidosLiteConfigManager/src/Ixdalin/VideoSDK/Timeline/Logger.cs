/*
 * Forwards every message to one shared DiagnosticLogClass instance through its IDiagnosticLog
 * interface, always adding the fixed numeric argument 3.
 */
using System.Security;
using Ixdalin.VideoSDK.GCALib;

namespace Ixdalin.VideoSDK.Timeline
{
    public class Logger
    {
        public static void LogMessage( string className, string functionName, string type, string message )
        {
            ((IDiagnosticLog)s_logger).LogMessage( className, functionName, type, 3, message);
        }
        static DiagnosticLog s_logger  = new DiagnosticLogClass();
    }
}
