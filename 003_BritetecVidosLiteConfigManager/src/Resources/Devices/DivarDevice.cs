using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// An analog DIVAR recorder, reached through the video SDK's DVR device proxy.
    /// </summary>
    public class DivarDevice : VsdkDevice
    {
        public DivarDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
            IconSet = IconIndexSet.Divar;
            m_progID = "GCA.DVR.DeviceProxy";
        }

        public override DeviceClassType DeviceClassType
        {
            get { return DeviceClassType.Divar; }
        }
    }
}
