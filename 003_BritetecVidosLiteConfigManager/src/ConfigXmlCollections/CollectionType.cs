/*
 * Two collection kinds; Devices is 0, the default.
 */
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public enum CollectionType
    {
        Devices,
        Preferences
    }
}
