/*
 * Holds one management Ethernet port as SANtricity reports it, copying channel, name, alias, IPv4
 * settings and enable flags, and converting link status to an int through
 * NetAppTools.GetLinkStatus.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class ManagementInterfaceSA : IManagementInterface
    {
        public int Channel { get; set; } = 0;
        public string InterfaceName { get; set; } = "";
        public string Alias { get; set; } = "";
        public int LinkStatus { get; set; }

        public string Ip { get; set; } = "";
        public string SubnetMask { get; set; } = "";
        public string GatewayIp { get; set; } = "";

        public bool Ipv4Enabled { get; set; }
        public bool Ipv6Enabled { get; set; }
        public string Ipv6LocalAddress { get; set; } = "";

        public ManagementInterfaceSA(SANtricity.Ethernet ethernet)
        {
            Channel = ethernet.channel;
            LinkStatus = (int)NetAppTools.GetLinkStatus(ethernet.linkStatus);
            InterfaceName = ethernet.interfaceName;
            Alias = ethernet.alias;
            Ip = ethernet.ipv4Address;
            SubnetMask = ethernet.ipv4SubnetMask;
            GatewayIp = ethernet.ipv4GatewayAddress;
            Ipv4Enabled = ethernet.ipv4Enabled;
            Ipv6Enabled = ethernet.ipv6Enabled;
            // This becomes null instead of the empty default when the source has no IPv6 local
            // address.
            Ipv6LocalAddress = ethernet?.ipv6LocalAddress?.address;
        }
    }
}
