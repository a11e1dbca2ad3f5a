using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class MulticastOnvifDiscoveryJob : OnvifDiscoveryJob
    {
        public MulticastOnvifDiscoveryJob(string id, string ipAddressSrc)
                    : base(id, ipAddressSrc, "239.255.255.250", true)
        {
        }
    }
}
