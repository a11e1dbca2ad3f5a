/*
 * Discovers a device over RCPP by loading all its initial values through an RcppDevice and
 * reporting the outcome once through SendDoneEvent. While the device object exists, the identity
 * properties read from it. After Dispose they fall back to the base class fields, and HwVersion
 * and GUID become empty. StartS1 begins the load, and the first initialValuesReceived callback
 * decides the result.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class DeviceDiscoveryRcpp : DeviceDiscovery
    {
        protected IDevice m_device;
        private bool m_initialValuesReceived;
        public override string HwVersion
        {
            get
            {
                if (m_device == null)
                {
                    return "";
                }
                return m_device.HWVersion;
            }
        }
        public override string SwVersion
        {
            get
            {
                if (m_device == null)
                {
                    return m_swVersion;
                }
                return m_device.SWVersion;
            }
        }
        public override DeviceType Type
        {
            get
            {
                if (m_device == null)
                {
                    return m_type;
                }
                return m_device.Type;
            }
            set => m_type = value;
        }
        public override string MacAddress
        {
            get
            {
                if (m_device == null)
                {
                    return m_macAddress;
                }
                return m_device.MacAddress;
            }
            set => m_macAddress = value;
        }
        public override string UnitName
        {
            get
            {
                if (m_device == null)
                {
                    return m_unitName;
                }
                return m_device.Name;
            }
            set => m_unitName = value;
        }
        /// <summary>
        /// Builds a new dictionary on every call, mapping each camera key to its sub-device name;
        /// changing the returned dictionary does not change the device.
        /// </summary>
        public override System.Collections.Generic.Dictionary<int, string> CameraName
        {
            get
            {
                if (m_device == null)
                {
                    return m_cameraName;
                }
                var dictionary = new System.Collections.Generic.Dictionary<int, string>();
                foreach (System.Collections.Generic.KeyValuePair<int, ISubDevice> item in m_device.Camera)
                {
                    dictionary.Add(item.Key, item.Value.Name);
                }
                return dictionary;
            }
        }
        public override string GUID
        {
            get
            {
                if (m_device == null)
                {
                    return string.Empty;
                }
                return m_device.GUID;
            }
        }
        /// <summary>
        /// Type is read before m_device is assigned, so the device is created with the type stored
        /// in the base class. The handler attached here is detached in Dispose.
        /// </summary>
        public DeviceDiscoveryRcpp(Url url, int timeout = 0) : base(url)
        {
            m_device = new RcppDevice(Type, url.ID, url);
            m_device.initialValuesReceived += Device_initialValuesReceived;
        }
        /// <summary>
        /// Detaching the handler before dropping the reference keeps later load callbacks from
        /// reaching this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (m_device != null)
            {
                m_device.initialValuesReceived -= Device_initialValuesReceived;
                m_device = null;
            }
        }
        public override void StartS1()
        {
            // Resetting the flag lets each StartS1 call report one result.
            m_initialValuesReceived = false;
            m_device.LoadInitialValues(LoadInitialValuesMode.All, null);
        }
        private void Device_initialValuesReceived(IDevice device, bool succeeded)
        {
            // Further callbacks after the first one are ignored until StartS1 runs again.
            if (m_initialValuesReceived)
            {
                return;
            }
            m_initialValuesReceived = true;
            if (succeeded)
            {
                SendDoneEvent(true, DeviceDiscovery.ResultEn.Ok);
                return;
            }
            // A failed load still counts as success when the device type was identified, that is,
            // when it is neither UNKNOWN nor GENERIC.
            DeviceType type = device.Type;
            if (type != DeviceType.UNKNOWN && type != DeviceType.GENERIC)
            {
                SendDoneEvent(true, DeviceDiscovery.ResultEn.Ok);
            }
            else
            {
                SendDoneEvent(false, DeviceDiscovery.ResultEn.Error);
            }
        }
    }
}
