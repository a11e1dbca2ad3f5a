/*
 * An internal contract that builds POST XML text for one ONVIF device operation.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    interface IOnvifRules
    {
        string CreatePostXmlData( OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation );

    }
}
