/*
 * Carries the target device, which VirtualMasksControl assigns during LoadValues.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VMSharedValues
    {
        public IDevice Device;
    }
}
