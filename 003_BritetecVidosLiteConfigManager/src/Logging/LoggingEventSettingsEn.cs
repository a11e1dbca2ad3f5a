/*
 * Logging setting identifiers numbered 0 to 3 on a long base.
 */
namespace Britetec.VidosLite.ConfigManager.Logging
{
	public enum LoggingEventSettingsEn : long
	{
		WriteMiniDump					= 0,
		WriteToNetLogFile				= 1,
		NetLogFilePath					= 2,
	    RcppLoggingFilter               = 3
	}
}
