using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.ModuleLog;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    /// <summary>
    /// Which set of configuration XML a collection holds.
    /// </summary>
    public enum CollectionType
    {
        Devices,
        Preferences
    }
}
