/*
 * Holds one address filter rule: an action, the first and last addresses of a range as 32-bit
 * unsigned numbers, and a device class, all set by the constructor and changeable through the
 * properties.
 */
using System;

using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class IpRange
    {
        public FilterActionEnum FilterAction
        {
            get
            {
                return m_action;
            }
            set
            {
                m_action = value;
            }
        }

        /// <summary>
        /// Begin and End are stored exactly as given; this class neither orders nor checks them
        /// against each other.
        /// </summary>
        public UInt32 Begin
        {
            get
            {
                return m_begin;
            }
            set
            {
                m_begin = value;
            }
        }

        public UInt32 End
        {
            get
            {
                return m_end;
            }
            set
            {
                m_end = value;
            }
        }

        public DeviceClassType DeviceClassType
        {
            get
            {
                return m_deviceClassType;
            }
            set
            {
                m_deviceClassType = value;
            }
        }

        public IpRange(FilterActionEnum action, UInt32 begin, UInt32 end, DeviceClassType deviceClassType)
        {
            m_action = action;
            m_begin = begin;
            m_end = end;
            m_deviceClassType = deviceClassType;
        }

        #region Data

        private FilterActionEnum m_action;

        private UInt32 m_begin;

        private UInt32 m_end;

        private DeviceClassType m_deviceClassType;

        #endregion
    }
}
