using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifGetRulesCollection
    {
        /// <summary>
        /// Generic rules for ONVIF-operations, supports most operations
        /// </summary>
        private static OnvifRules m_onvifRulesGeneric = new OnvifRules();

        /// <summary>
        /// Create XML-Data to POST for ONVIF-operation 'GET'
        /// </summary>
        /// <param name="device"></param>
        /// <param name="onvifOperation"></param>
        /// <returns></returns>
        public static string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            // A null device or operation yields an empty body.
            if (device == null || onvifOperation == null)
                return "";

            return m_onvifRulesGeneric.CreatePostXmlData(device, onvifOperation);
        }
    }
}
