/*
 * Message severity codes; Debug is zero and therefore the default value.
 */
namespace Britetec.VidosLite.ConfigManager;

public enum MsgType
{
    Debug = 0,
    Error = 1,
    Info = 2
}
