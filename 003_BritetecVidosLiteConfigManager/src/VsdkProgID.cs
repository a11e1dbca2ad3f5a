/*
 * Collects ProgID-style strings of the form GCA.<type>.DeviceProxy, one per device family, so
 * callers share a single spelling of each.
 */
namespace Britetec.VidosLite.ConfigManager;

public struct VsdkProgID
{
    public const string DiBos = "GCA.DiBos.DeviceProxy";
    public const string Divar600 = "GCA.Divar600.DeviceProxy";
    public const string Divar700 = "GCA.Divar700.DeviceProxy";
    public const string DVR5000 = "GCA.DVR5000.DeviceProxy";
    public const string ONVIF = "GCA.ONVIF.DeviceProxy";
    public const string RTSP = "GCA.RTSP.DeviceProxy";
    public const string VIP = "GCA.VIP.DeviceProxy";
}
