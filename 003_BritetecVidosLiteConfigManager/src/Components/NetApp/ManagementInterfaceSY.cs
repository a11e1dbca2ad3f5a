/*
 * Exposes one SDK management port description as IManagementInterface. Each getter reads the
 * wrapped object at the moment of access, returning 0, an empty string or false when no object was
 * supplied. Each setter discards its value, so this class cannot change the port.
 * ESeriesDeviceSY.setMgmtInterfaceProperties is where address, mask and gateway are written.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    using Ixdalin.StorageSDKs.ESeries;

    public class ManagementInterfaceSY : IManagementInterface
    {
        /// <summary>
        /// May be null, for example when PortResultSY is given a null entry in its management list.
        /// Every getter guards against that.
        /// </summary>
        private ManagementInterface m_managementInterface;

        /// <summary>
        /// Stores the reference without checking it; nothing is read until a property is accessed.
        /// </summary>
        public ManagementInterfaceSY(ManagementInterface managementInterface)
        {
            m_managementInterface = managementInterface;
        }

        public int Channel
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return 0;
                }

                return m_managementInterface.channel;
            }

            // Writes are ignored here and in every other setter of this class, and values come
            // from the wrapped SDK object.
            set
            {
                return;
            }
        }

        public int LinkStatus
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return 0;
                }

                return m_managementInterface.linkStatus;
            }

            set
            {
                return;
            }
        }

        public string InterfaceName
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return "";
                }

                return m_managementInterface.interfaceName;
            }

            set
            {
                return;
            }
        }

        public string Alias
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return "";
                }

                return m_managementInterface.alias;
            }

            set
            {
                return;
            }
        }

        public string Ip
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return "";
                }

                return m_managementInterface.ip;
            }

            set
            {
                return;
            }
        }

        public string SubnetMask
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return "";
                }

                return m_managementInterface.subnetMask;
            }

            set
            {
                return;
            }
        }

        public string GatewayIp
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return "";
                }

                return m_managementInterface.gatewayip;
            }

            set
            {
                return;
            }
        }

        /// <summary>
        /// The IPv4 and IPv6 flags are independent values, and both read false when nothing is
        /// wrapped.
        /// </summary>
        public bool Ipv4Enabled
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return false;
                }

                return m_managementInterface.ipv4Enabled;
            }

            set
            {
                return;
            }
        }

        public bool Ipv6Enabled
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return false;
                }

                return m_managementInterface.ipv6Enabled;
            }

            set
            {
                return;
            }
        }

        public string Ipv6LocalAddress
        {
            get
            {
                if (m_managementInterface == null)
                {
                    return "";
                }

                return m_managementInterface.ipv6LocalAddress;
            }

            set
            {
                return;
            }
        }
    }
}
