/*
 * Builds the POST body for Set operations. The Device and DeviceIO services each have a specific
 * rule object, and other services use the generic rules directly. An empty result from a specific
 * rule also falls back to the generic rules, and a null device or operation yields an empty
 * string.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifSetRulesCollection
    {
        /// <summary>
        /// Collection of specific rules for protocol ONVIF, operations 'Set'
        /// </summary>
        private static Dictionary<ServiceEn, IOnvifRules> m_onvifSetRules = new Dictionary<ServiceEn, IOnvifRules>{
            { ServiceEn.Device, new OnvifSetRulesDevice() },
            { ServiceEn.DeviceIO, new OnvifSetRulesDeviceIO() },
        };

        private static OnvifRules m_onvifRulesGeneric = new OnvifRules();

        public static string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            if (device == null || onvifOperation == null)
                return "";

            string retVal = "";
            // An empty string from the specific rule means it does not handle this operation.
            if (m_onvifSetRules.ContainsKey(onvifOperation.Service))
                retVal = m_onvifSetRules[onvifOperation.Service].CreatePostXmlData(device, onvifOperation);

            // leave empty if there is no special treating

            if (string.IsNullOrEmpty(retVal))
                retVal = m_onvifRulesGeneric.CreatePostXmlData(device, onvifOperation);

            return retVal;
        }
    }
}
