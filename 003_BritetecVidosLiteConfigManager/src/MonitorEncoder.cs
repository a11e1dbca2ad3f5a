/*
 * H264 and VDB equal MPEG, so all three share the value zero.
 */
namespace Britetec.VidosLite.ConfigManager;

public enum MonitorEncoder
{
    MPEG = 0,
    JPEG = 1,
    H264 = MPEG,
    VDB = MPEG
}
