/*
 * Entry point that picks the POST XML builder for an ONVIF operation from the start of its name.
 * Get, Set, Create, Delete, Remove and Add each go to their own collection, and every other name
 * goes to the generic rules. A null device or operation yields an empty string.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifRulesCollection
    {
        /// <summary>
        /// Generic rules for ONVIF-operations, supports most operations
        /// </summary>
        private static OnvifRules m_onvifRulesGeneric = new OnvifRules();

        /// <summary>
        /// Create XML-Data to POST for ONVIF-operation
        /// </summary>
        /// <param name="device"></param>
        /// <param name="onvifOperation"></param>
        /// <returns></returns>
        public static string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            if (device == null || onvifOperation == null)
                return "";

            // Prefixes are tested in this order and the first match wins. The test is
            // case-sensitive, so a name such as getProfiles skips every branch and reaches the
            // generic rules below.
            if (onvifOperation.Name.StartsWith("Get"))
                return OnvifGetRulesCollection.CreatePostXmlData(device, onvifOperation);

            if (onvifOperation.Name.StartsWith("Set"))
                return OnvifSetRulesCollection.CreatePostXmlData(device, onvifOperation);

            if (onvifOperation.Name.StartsWith("Create"))
                return OnvifCreateRulesCollection.CreatePostXmlData(device, onvifOperation);

            if (onvifOperation.Name.StartsWith("Delete"))
                return OnvifDeleteRulesCollection.CreatePostXmlData(device, onvifOperation);

            if (onvifOperation.Name.StartsWith("Remove"))
                return OnvifRemoveRulesCollection.CreatePostXmlData(device, onvifOperation);

            if (onvifOperation.Name.StartsWith("Add"))
                return OnvifAddRulesCollection.CreatePostXmlData(device, onvifOperation);

            if (device != null && onvifOperation != null)
                return m_onvifRulesGeneric.CreatePostXmlData(device, onvifOperation);
            return "";
        }
    }
}
