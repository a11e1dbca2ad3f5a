using System.Collections.Generic;
using System.Xml;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// The root database of a start with devices on the command line (--device): it lives in
    /// memory only and holds just the devices handed to AddDevices.
    /// </summary>
    public class FixedRootSystemConfig : SystemConfig
    {
        public FixedRootSystemConfig() : base(null)
        {
            ID = "FixedRootSystemConfig";
            m_isRootConfig = true;
        }

        protected override SystemDataFileClient OpenFile()
        {
            var file = new SystemDataFileClient();
            file.XmlDocument = new XmlDocument();
            file.XmlDocument.LoadXml(EmptyDatabase);
            return file;
        }

        public override void Flush(bool force = false)
        {
        }

        public void AddDevices(List<IDevice> devices)
        {
            foreach (IDevice device in devices)
            {
                SCDevice scDevice = DeviceCreator.CreateSCDevice(device, this);
                SetValue("/system/devices/device[@id='" + scDevice.ID + "']", scDevice.CurrentXML.OuterXml);
            }
        }
    }
}
