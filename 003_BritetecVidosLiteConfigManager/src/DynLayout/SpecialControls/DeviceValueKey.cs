/*
 * Pairs a device with a line number (default -1) as a value-equality key: two keys are equal when
 * their devices are Equal and their lines match.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    // Hilfsklasse für Schlüssel, Multicontrols
    public class DeviceValueKey
    {
        public IDevice Device;
        public int Line = -1;

        public DeviceValueKey(IDevice dev, int line = -1)
        {
            Device = dev;
            Line = line;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeviceValueKey) || Device == null)
                return false;
            if (Device.Equals((obj as DeviceValueKey).Device) && Line == (obj as DeviceValueKey).Line)
                return true;
            return false;
        }

        /// <summary>
        /// Adds the line to the device hash, consistent with Equals; a key with a null Device
        /// equals nothing, not even itself, yet still hashes to its Line.
        /// </summary>
        public override int GetHashCode()
        {
            if (Device == null)
                return Line;
            return Device.GetHashCode() + Line;
        }
    }
}
