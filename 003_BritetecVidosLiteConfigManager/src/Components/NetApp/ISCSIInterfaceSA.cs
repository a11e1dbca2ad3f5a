/*
 * Wraps one iSCSI host port reported by SANtricity as read-only values. The constructor copies the
 * channel, speeds, IPv4 settings and enable flags from the Iscsi object, and converts the link
 * status through NetAppTools.GetLinkStatus. It reads the nested interface and IPv4 data without
 * null checks, so those must be present. IsBackupPort depends on the ESeriesIscsiStorageSystem in
 * the value collection, whose Init must already have set SupportsMultipathing.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class ISCSIInterfaceSA : IISCSIInterface
    {
        public int Channel { get; }
        public string CurrentInterfaceSpeed { get; } = "";
        public string MaximumInterfaceSpeed { get; } = "";
        public List<string> SupportedInterfaceSpeeds { get; } = new List<string>();
        public int LinkStatus { get; }
        public string Ip { get; } = "";
        public string SubnetMask { get; } = "";
        public string GatewayIp { get; } = "";
        public bool AutoConfigSupport { get; }
        public bool Ipv4Enabled { get; }
        public bool Ipv6Enabled { get; }
        public bool IsBackupPort { get;  }

        // port is not configured properly for multipath ,where ports associated with the same controller with the same channel arenot the backup 
        // or alt ports of each other Channels 1,3 on controller  0 and same for controller 1 we need to flag them
        public ISCSIInterfaceSA(SANtricity.Iscsi iscsi, SANtricity.SANtricityValueCollection valueCollection, int controllerSlot)
        {
            Channel = iscsi.channel;
            LinkStatus = (int)NetAppTools.GetLinkStatus(iscsi.interfaceData.ethernetData.linkStatus);
            CurrentInterfaceSpeed = iscsi.interfaceData.ethernetData.currentInterfaceSpeed;
            MaximumInterfaceSpeed = iscsi.interfaceData.ethernetData.maximumInterfaceSpeed;
            // The property takes the source list itself, replacing the empty default.
            SupportedInterfaceSpeeds = iscsi.interfaceData.ethernetData.supportedInterfaceSpeeds;
            Ip = iscsi.ipv4Data.ipv4AddressData.ipv4Address;
            SubnetMask = iscsi.ipv4Data.ipv4AddressData.ipv4SubnetMask;
            GatewayIp = iscsi.ipv4Data.ipv4AddressData.ipv4GatewayAddress;
            AutoConfigSupport = iscsi.interfaceData.ethernetData.autoconfigSupport;
            Ipv4Enabled = iscsi.ipv4Enabled;
            Ipv6Enabled = iscsi.ipv6Enabled;

            // VidosLite-8668
            if (valueCollection.ESeriesIscsiStorageSystem != null && valueCollection.ESeriesIscsiStorageSystem.SupportsMultipathing)
            {
                // An odd sum of controller slot and channel marks a backup port: slot 1 with
                // channel 2 gives 3 and is a backup, while slot 1 with channel 1 gives 2 and is
                // not. Without multipathing every port stays non-backup.
                IsBackupPort = ((controllerSlot + iscsi.channel) % 2) != 0;
            }
        }

    }
}
