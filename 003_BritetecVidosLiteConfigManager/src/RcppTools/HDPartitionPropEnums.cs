/*
 * Two int enums for HD partition storage type and audio type; each uses 255 for Unknown, which
 * leaves 2 to 254 unassigned for storage and 3 to 254 unassigned for audio.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>HD partition storage type.</summary>

    public enum HDPartitionPropStorageType : int
    {
        Linear                      = 0,
        Ring                        = 1,
        Unknown                     = 255
    }

    /// <summary>HD partition audio type.</summary>

    public enum HDPartitionPropAudioType : int
    {
        None                        = 0,
        G711                        = 1,
        Mpeg2ProgramStream          = 2,
        Unknown                     = 255       
    }
}
