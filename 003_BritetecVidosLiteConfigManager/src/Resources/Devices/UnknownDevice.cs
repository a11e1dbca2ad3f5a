using System.ComponentModel;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// A device of a type the program does not know (from the database or a scan). It keeps what
    /// was stored about it and has nothing to load.
    /// </summary>
    public class UnknownDevice : Device
    {
        public UnknownDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            m_initialValuesState = InitialValuesState.LoadFailed;
            SendInitialValuesReceivedEvent();
        }
    }
}
