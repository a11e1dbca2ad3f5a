/*
 * A contract for a collection identified by a Key that fills itself from a Deserializer.
 */
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public interface IDeserializedCollection
    {
        string Key { get; }
        void Deserialize(Deserializer ds);
    }
   
}
