/*
 * Combinable log destination flags; no member names the value zero.
 */
namespace Britetec.VidosLite.ConfigManager.Logging
{
    [System.Flags]
	public enum LogDestinationType
	{
        NetLog = 1,        
		OutputDialog = 2,
        AppLogFile = 4
    }
}
