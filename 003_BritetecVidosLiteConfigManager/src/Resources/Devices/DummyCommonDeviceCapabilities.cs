/*
 * Answers every capability query of a disposed device with nothing: zero counts and ports, false
 * for each feature and an unknown category. One shared instance serves all such devices, so
 * callers keep reading capabilities without a null check.
 */
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Capabilities of a disposed device: no inputs, outputs or ports, and no capability source.
    /// </summary>
    public class DummyCommonDeviceCapabilities : ICommonDeviceCapabilities
    {
        /// <summary>
        /// This is the only instance, because the constructor is private. It holds no state, so any
        /// number of devices can share it.
        /// </summary>
        public static readonly DummyCommonDeviceCapabilities Instance = new DummyCommonDeviceCapabilities();

        private DummyCommonDeviceCapabilities() { }

        public int VideoInputCount => 0;
        public int VideoInputCountNonVirtual => 0;
        public int VideoOutputCount => 0;
        public int AudioInputCount => 0;
        public int AudioOutputCount => 0;
        public bool AudioLineIn => false;
        public bool AudioLineOut => false;
        public bool AudioMic => false;
        public bool AudioLoudspeaker => false;
        public int DigitalInputCount => 0;
        public int DigitalOutputCount => 0;
        public int TranscoderCount => 0;
        public int RecordingStreamCount => 0;
        public CommonDeviceCapabilities.DeviceCategoryEn DeviceCategory => CommonDeviceCapabilities.DeviceCategoryEn.Unknown;
        public ushort HTTPPort => 0;
        public ushort HTTPSPort => 0;
        public bool SerialPort => false;
        public bool IsInForcePwdMode => false;
        public bool IsHD => false;

        /// <summary>
        /// Each Try method sets its out value to null and returns false. Callers therefore take
        /// their no-capabilities path instead of reading RCP+, BiCom or common capability data.
        /// </summary>
        public bool TryGetRcpp(out ConfDeviceCapabilities caps)
        {
            caps = null;
            return false;
        }

        public bool TryGetBiCom(out BiComDeviceProperties caps)
        {
            caps = null;
            return false;
        }

        public bool TryGetCommon(out ConfCapabilityList list)
        {
            list = null;
            return false;
        }
    }
}
