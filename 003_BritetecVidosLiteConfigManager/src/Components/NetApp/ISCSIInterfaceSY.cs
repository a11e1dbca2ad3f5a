/*
 * Exposes one SDK iSCSI port description as IISCSIInterface, turning the SDK's numeric speed codes
 * into the speed names used by ESeriesDeviceSY. Every getter reads the wrapped object when
 * accessed. If no object was supplied, it returns 0, an empty string, false or "speedUnknown".
 * Only LinkStatus has a setter, and it ignores the value.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    using System.Collections.Generic;
    using Ixdalin.StorageSDKs.ESeries;

    internal class ISCSIInterfaceSY : IISCSIInterface
    {
        /// <summary>
        /// May be null, so each getter checks it before reading.
        /// </summary>
        private ISCSIInterface m_ISCSIInterface;
        /// <summary>
        /// Maps each numeric speed code to its name and is the inverse of the name-to-code table in
        /// ESeriesDeviceSY. Code 0, like any other code not listed, has no name.
        /// </summary>
        private Dictionary<int, string> m_speedMapIntToString = new Dictionary<int, string>
        {
            { 1, "speedUnknown"}, { 2, "speed1gig" }, { 3, "speed2gig" }, { 4, "speed4gig" }, { 5, "speed10gig" }, { 6, "speed15gig" }, { 7, "speed3gig" }, { 8, "speed10meg" }, { 9, "speed100meg" }, { 10, "speed2pt5Gig" }, { 11, "speed5gig" }, { 12, "speed20gig" }, { 13, "speed30gig" }, { 14, "speed60gig" }, { 15, "speed8gig" }, { 16, "speed6gig" }, { 17, "speed40gig" }, { 18, "speed16gig" }, { 19, "speed56gig" }, { 20, "speed12gig" }
        };

        public ISCSIInterfaceSY(ISCSIInterface iscsiInterface)
        {
            m_ISCSIInterface = iscsiInterface;
        }

        public int Channel
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return 0;
                }

                return m_ISCSIInterface.channel;
            }
        }

        public int LinkStatus
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return 0;
                }

                return m_ISCSIInterface.linkStatus;
            }

            set
            {
                return;
            }
        }

        public string CurrentInterfaceSpeed
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return "speedUnknown";
                }

                // For example, a current speed code of 5 returns "speed10gig". A code not in the
                // table, such as 0, returns "speedUnknown", just as a missing interface does.
                if (m_speedMapIntToString.TryGetValue(m_ISCSIInterface.currentInterfaceSpeed, out string currentIntefafeSpeedInt))
                {
                    return currentIntefafeSpeedInt;
                }

                return "speedUnknown";
            }
        }

        public string MaximumInterfaceSpeed
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return "speedUnknown";
                }

                // Same lookup as CurrentInterfaceSpeed, applied to the maximum speed code.
                if (m_speedMapIntToString.TryGetValue(m_ISCSIInterface.maximumInterfaceSpeed, out string maxIntefafeSpeedInt))
                {
                    return maxIntefafeSpeedInt;
                }

                return "speedUnknown";
            }
        }

        public List<string> SupportedInterfaceSpeeds
        {
            get
            {
                // A new list is built on each read. It is empty when there is no interface or no
                // speed list.
                List<string> supportedSpeeds = new List<string>();

                if (m_ISCSIInterface != null && m_ISCSIInterface.supportedInterfaceSpeeds != null)
                {
                    foreach (var supportedSpeed in m_ISCSIInterface.supportedInterfaceSpeeds)
                    {
                        // Codes with no name are dropped rather than turned into "speedUnknown",
                        // so the list can be shorter than the SDK's. For example, codes 2, 0 and 5
                        // give "speed1gig" and "speed10gig".
                        if (m_speedMapIntToString.TryGetValue(supportedSpeed, out string currentSupportedSpeedInt))
                        {
                            supportedSpeeds.Add(currentSupportedSpeedInt);
                        }
                    }
                }

                return supportedSpeeds;
            }
        }

        public string Ip
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return "";
                }

                return m_ISCSIInterface.ip;
            }
        }

        public string SubnetMask
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return "";
                }

                return m_ISCSIInterface.subnetMask;
            }
        }

        public string GatewayIp
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return "";
                }

                return m_ISCSIInterface.gatewayip;
            }
        }

        public bool AutoConfigSupport
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return false;
                }

                return m_ISCSIInterface.autoConfigSupport;
            }
        }

        public bool Ipv4Enabled
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return false;
                }

                return m_ISCSIInterface.ipv4Enabled;
            }
        }

        public bool Ipv6Enabled
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return false;
                }

                return m_ISCSIInterface.ipv6Enabled;
            }
        }

        public bool IsBackupPort
        {
            get
            {
                if (m_ISCSIInterface == null)
                {
                    return false;
                }

                return m_ISCSIInterface.isBackupPort;
            }
        }
    }
}
