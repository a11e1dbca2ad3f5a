/*
 * Holds a PTZ timeout range as two nullable strings, minimum and maximum.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
	public class OnvifPtzConfigurationOptions
	{
		public string? PTZTimeoutMin;
		public string? PTZTimeoutMax;
	}
}
