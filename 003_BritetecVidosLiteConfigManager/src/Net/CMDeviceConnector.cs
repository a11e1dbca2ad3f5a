/*
 * Connects to a device given its URL. Connect creates a device object whose type flags depend on
 * DeviceClassType, records it with the caller's tag, subscribes to initialValuesReceived and
 * starts loading every initial value. When that callback fires, connectResult is raised with the
 * stored tag, and the device is dropped and unsubscribed, so each device reports once. Disconnect
 * unsubscribes every pending device and clears the table.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class CMDeviceConnector
    {
        /// <summary>
        /// The tag is the caller's object and is passed back unchanged with the result.
        /// </summary>
        public delegate void ConnectResultEvent(IDevice device, Boolean succeeded, Object tag);
        public event ConnectResultEvent connectResult;

        /// <summary>
        /// Devices still waiting for initial values, keyed by device; every access locks on this
        /// dictionary.
        /// </summary>
        private Dictionary<IDevice, DeviceItem> m_devices = new Dictionary<IDevice, DeviceItem>();

        public CMDeviceConnector()
        {

        }

        public void Connect(String url, DeviceClassType deviceType, Object tag = null)
        {
            Url u = new Url(url);
            IDevice device = null;
            switch (deviceType)
            {
                case DeviceClassType.Rcpp:
                    // The device type is a flag set combining one concrete type with its device
                    // group.
                    device = Device.Create(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DeviceTypeRcppCam |
                                           Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DeviceGroupRcppDevices, u.IpAddress, u);
                    break;
                case DeviceClassType.Onvif:
                    device = Device.Create(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DeviceTypeCmaiCam |
                                           Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DeviceTypeCmaiAmg |
                                           Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.DeviceGroupCmaiDevices, u.IpAddress, u);
                    break;
                default:
                    // An unsupported class type raises the event at once with a null device and
                    // false; nothing is recorded or loaded.
                    this.connectResult?.Invoke(device, false, tag);
                    return;
            }

            lock (m_devices)
            {
                // If an equal device is already pending, the first entry and its tag are kept.
                if (!m_devices.ContainsKey(device))
                {
                    m_devices.Add(device, new DeviceItem(device, tag));
                }
            }

            // The handler is attached before loading starts, so a result raised during
            // LoadInitialValues itself still reaches it.
            device.initialValuesReceived += Device_initialValuesReceived;
            device.LoadInitialValues(LoadInitialValuesMode.All);
        }

        public void Disconnect()
        {
            lock (m_devices)
            {
                foreach (KeyValuePair<IDevice, DeviceItem> d in m_devices)
                {
                    d.Key.initialValuesReceived -= Device_initialValuesReceived;
                }
                m_devices.Clear();
            }
        }

        void Device_initialValuesReceived(IDevice device, Boolean succeeded)
        {
            DeviceItem item = null;
            lock (m_devices)
            {
                // After Disconnect the lookup finds nothing and the result is raised with a null
                // tag.
                m_devices.TryGetValue(device, out item);
            }
            // The event is raised outside the lock, so handlers don't run while the table is
            // locked.
            this.connectResult?.Invoke(device, succeeded, item != null ? item.Tag : null);
            lock (m_devices)
            {
                if (m_devices.ContainsKey(device))
                {
                    m_devices.Remove(device);
                }
                // Unsubscribing here means later callbacks from this device no longer raise
                // connectResult.
                device.initialValuesReceived -= Device_initialValuesReceived;
            }
        }

    }
}
