using Britetec.VidosLite.ConfigManager.Net;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// View over a device's binary network settings block; each property reads or writes a fixed
    /// byte range.
    /// </summary>
    public class RcppDeviceIpAddress : ConfBase, Utility.IValueView, IReflectionAware
	{
        public string[,] VVItems
        {
            get
            {
                // Pairs of display label and property name, read by the value view to list fields
                // in this order.
                return new string[,]
                {
                    {"MAC", "MAC"},
                    {"Version", "Version"},
                    {"IPv4 address", "Ipv4Address"},
                    {"IPv4 subnet mask", "Ipv4SubnetMask"},
                    {"IPv4 gateway", "Ipv4Gateway"},
                    {"IPv6 address", "Ipv6Address"},
                    {"IPv6 gateway", "Ipv6Gateway"},
                    {"IPv6 prefix length", "Ipv6PrefixLen"},
                    {"Selector", "SelectorString"},
                };
            }
        }


        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            RcppDeviceIpAddress item = new RcppDeviceIpAddress(value);

            return RcppValueView.Get(typeof(RcppDeviceIpAddress), item);
        }


        /// <summary>
        /// 149 bytes are needed to reach the selector byte at offset 148.
        /// </summary>
        private int m_minLen = 149;



        /// <summary>
        /// Gets or sets the network media access control layer (MAC) address.
        ///
        /// Min Byte Length: 6 bytes
        /// </summary>
        public string MAC
        {
            get
            {
                return NetUtil.GetMacAddressString(m_valArr, 0);
            }
            set
            {
                // Setters leave a short or missing block unchanged instead of writing past its
                // end.
                if (ArrIsNullOrInvalidLength(m_minLen))
                {
                    return;
                }
                Utility.ConvertArray.Copy(ref m_valArr, 0, 6, NetUtil.GetByteArrMacAddress(value));
            }
        }

        /// <summary>
        /// Gets or sets the IP version of the MAC property.
        ///
        /// Min Byte Length: 1 bytes
        /// </summary>
        public byte Version
        {
            get
            {
                // Offset 6 follows the 6-byte MAC at offsets 0 to 5.
                return GetByte(6);
            }
            set
            {
                SetByte(6, value);
            }
        }

        /// <summary>
        /// Gets or sets the IPv4 address.
        ///
        /// Min Byte Length: 4 bytes
        /// </summary>
        public string Ipv4Address
        {
            get 
            {
                // Byte layout: IPv4 address at 8, mask at 12, gateway at 16, each 4 bytes.
                return NetUtil.GetIpAddressString(m_valArr, 8);
            }
            set 
            {
                if (ArrIsNullOrInvalidLength(m_minLen))
                {
                    return;
                }                
                Utility.ConvertArray.Copy(ref m_valArr, 8, 4, 
                    NetUtil.GetIpAddressByteArr(value));
            }
        }

        /// <summary>
        /// Gets or sets the IPv4 subnet mask.
        ///
        /// Min Byte Length: 4 bytes
        /// </summary>
        public string Ipv4SubnetMask
        {
            get
            {
                return NetUtil.GetIpAddressString(m_valArr, 12);
            }
            set
            {
                if (ArrIsNullOrInvalidLength(m_minLen))
                {
                    return;
                }                
                Utility.ConvertArray.Copy(ref m_valArr, 12, 4, 
                    NetUtil.GetIpAddressByteArr(value));
            }
        }

        /// <summary>
        /// Gets or sets the default IPv4 gateway.
        ///
        /// Min Byte Length: 4 bytes
        /// </summary>
        public string Ipv4Gateway
        {
            get 
            {
                return NetUtil.GetIpAddressString(m_valArr, 16);
            }
            set 
            {
                if (ArrIsNullOrInvalidLength(m_minLen))
                {
                    return;
                }                
                Utility.ConvertArray.Copy(ref m_valArr, 16, 4,
                    NetUtil.GetIpAddressByteArr(value));
            }
        }

        /// <summary>
        /// Gets or sets the IPv6 address.
        ///
        /// Min Byte Length: 64 bytes
        /// </summary>
        public string Ipv6Address
        {
            get 
            {
                if (ArrIsNullOrInvalidLength(m_minLen))
                {
                    return "";
                }
                // IPv6 fields are fixed 64-byte text slots, address at 20 and gateway at 84,
                // ending at 147.
                return Utility.ConvertArray.ToString(m_valArr, 20, 64); 
            }
            set 
            {
                // Unlike the IPv4 setters, this one has no length check before copying.
                Utility.ConvertArray.Copy(ref m_valArr, 20, 64, Utility.ConvertArray.FromString(value, 64));
            }
        }

        /// <summary>
        /// Gets or sets the default IPv6 gateway.
        ///
        /// Min Byte Length: 64 bytes
        /// </summary>
        public string Ipv6Gateway
        {
            get
            {
                if (ArrIsNullOrInvalidLength(m_minLen))
                {
                    return "";
                }
                return Utility.ConvertArray.ToString(m_valArr, 84, 64);
            }
            set 
            {
                Utility.ConvertArray.Copy(ref m_valArr, 84, 64, Utility.ConvertArray.FromString(value, 64));
            }
        }

        /// <summary>
        /// Gets or sets the prefix length of the IPv6 address.
        ///
        /// Min Byte Length: 1 bytes
        /// </summary>
        public byte Ipv6PrefixLen
        {
            get
            {
                // The prefix length sits at offset 7, between the version byte and the IPv4
                // address.
                return GetByte(7);
            }
            set
            {
                SetByte(7, value);
            }
        }

        /// <summary>
        /// Gets or sets the bit field to select IP mode and priority.
        ///
        /// Min Byte Length: 1 bytes
        /// </summary>
        /// <remarks>Configuration version: 2</remarks>
        public RcppDeviceIpAddressSelectorEn Selector
        {
            get
            {
                // The selector byte exists only from configuration version 2 onward.
                return (RcppDeviceIpAddressSelectorEn)GetByte(148);
            }
            set
            {
                SetByte(148, (byte)value);
            }
        }

        public string SelectorString
        {
            get
            {
                // Renders the set flags of the selector as a comma-separated list.
                return Utility.EnumTools.GetStringSetFlagsFromIntEnumValue<RcppDeviceIpAddressSelectorEn>(Selector, ',');
            }
        }

        public RcppDeviceIpAddress(byte[] arr) : base(arr)
        {
        }
    }
}
