/*
 * Builds the POST body for Create operations. A service-specific rule object is tried first, and
 * the generic rules are used whenever none exists for the service or it returns an empty string. A
 * null device or operation yields an empty string.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    internal class OnvifCreateRulesCollection
    {
        /// <summary>
        /// Collection of specific rules for protocol ONVIF, operations 'Create'
        /// </summary>
        private static Dictionary<ServiceEn, IOnvifRules> m_onvifCreateRules = new Dictionary<ServiceEn, IOnvifRules>{
            { ServiceEn.Device, new OnvifCreateRulesDevice() },
        };

        private static OnvifRules m_onvifRulesGeneric = new OnvifRules();

        public static string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            if (device == null || onvifOperation == null)
                return "";

            string retVal = "";
            // Only ServiceEn.Device has a specific rule here, and it handles just CreateUsers, so
            // other Device operations come back empty and fall back to the generic rules.
            if (m_onvifCreateRules.ContainsKey(onvifOperation.Service))
                retVal = m_onvifCreateRules[onvifOperation.Service].CreatePostXmlData(device, onvifOperation);

            // leave empty if there is no special treating

            if (string.IsNullOrEmpty(retVal))
                retVal = m_onvifRulesGeneric.CreatePostXmlData(device, onvifOperation);

            return retVal;
        }
    }
}
