/*
 * Builds a WS-Discovery Probe that asks for ONVIF NetworkVideoTransmitter devices and passes it,
 * UTF-8 encoded, to the UDP discovery base job together with the source and destination addresses,
 * port 3702 and the multicast flag. The job ID becomes the probe's MessageID after "uuid:", so one
 * ID ties a probe to the replies that echo it.
 */
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// WS-Discovery probe for ONVIF video transmitters on UDP 3702. The probe's message id carries
    /// the job ID, which a device echoes in its ProbeMatch (OnvifDiscovery checks for it).
    /// </summary>
    public class OnvifDiscoveryJob : UdpDeviceDiscoveryJob
    {
        public const int WsDiscoveryPort = 3702;

        public OnvifDiscoveryJob(string id, string ipAddressSrc, string ipAddressDst, bool multicast)
            : base(id, ipAddressSrc, ipAddressDst, WsDiscoveryPort, Encoding.UTF8.GetBytes(Probe(id)), multicast)
        {
        }

        /// <summary>
        /// Static because it runs inside the constructor's base initializer, before the instance
        /// exists, so it can use only its argument; id is pasted in as given, with no XML escaping.
        /// </summary>
        private static string Probe(string id)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\""
                + " xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">"
                + "<s:Header><a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action>"
                + "<a:MessageID>uuid:" + id + "</a:MessageID>"
                + "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo>"
                + "<a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To></s:Header>"
                + "<s:Body><d:Probe><d:Types>dn:NetworkVideoTransmitter</d:Types></d:Probe></s:Body></s:Envelope>";
        }
    }
}
