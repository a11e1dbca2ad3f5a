namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using System.Collections.Generic;

    using Britetec.VidosLite.ConfigManager.Controls;

    /// <summary>
    /// The "Network Scan" view: the devices the network scan finds, and the configuration view of
    /// the selected ones.
    /// </summary>
    public class DeviceResourceView : ResourceView
    {
        protected IDeviceConfigView m_deviceConfigView;

        /// <summary>Set once the first scan result has been shown.</summary>
        protected bool m_firstInitDone;

        public DeviceResourceView()
        {
            NetworkScanRcpPlusDevices.networkScanBegin += NetworkScanBegin;
            NetworkScanRcpPlusDevices.networkScanDone += NetworkScanDone;
        }

        public override CM_Resource Resource
        {
            get { return CM_Resource.Devices; }
        }

        public IDeviceConfigView DeviceConfigView
        {
            get { return m_deviceConfigView; }
        }

        /// <summary>Loads the selected devices' values again (e.g. after Set Session Authentication), as My Devices does.</summary>
        public override void Reload()
        {
            base.Reload();
            DoSelect();
        }

        public override void Shutdown()
        {
            m_shutdown = true;
            DisconnectEvents();
            m_deviceConfigView?.Shutdown();
            base.Shutdown();
        }

        protected virtual void DisconnectEvents()
        {
            NetworkScanRcpPlusDevices.networkScanBegin -= NetworkScanBegin;
            NetworkScanRcpPlusDevices.networkScanDone -= NetworkScanDone;
        }

        protected virtual void NetworkScanBegin()
        {
        }

        protected virtual void NetworkScanDone(IEnumerable<IDevice> devices)
        {
            m_firstInitDone = true;
        }

        /// <summary>Takes the devices selected in the tree as the targets.</summary>
        protected virtual void SetListSelectedDevices()
        {
        }

        /// <summary>The allocation editor belongs to the system view; the network scan has none.</summary>
        public virtual void ShowDeviceAllocationEditor()
        {
        }
    }
}
