/*
 * Builds the POST XML body for operations whose names start with Add. A null device or operation
 * yields an empty string; otherwise the generic rules produce the body.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    internal class OnvifAddRulesCollection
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
