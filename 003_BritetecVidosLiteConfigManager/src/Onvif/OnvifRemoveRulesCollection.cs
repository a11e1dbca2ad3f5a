/*
 * Builds the POST XML body for operations whose names start with Remove. It returns an empty
 * string for a null device or operation and otherwise uses the generic rules.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    internal class OnvifRemoveRulesCollection
    {
        private static OnvifRules m_onvifRulesGeneric = new OnvifRules();

        public static string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            if (device == null || onvifOperation == null)
                return "";

            return m_onvifRulesGeneric.CreatePostXmlData(device, onvifOperation);
        }
    }
}
