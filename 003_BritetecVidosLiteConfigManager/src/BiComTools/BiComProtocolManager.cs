/*
 * Routes reads and writes of bicom: values to the devices behind an I/O target, and uses the
 * manager's Targets when no target is given. In video line mode each non-virtual camera's device
 * gets the call, and a multi-sensor camera also passes its camera ID as the command number
 * descriptor. Otherwise every device of the target is called. Each call gets a new ValueOptions
 * built from the caller's options.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComProtocolManager : ProtocolManager
    {
        public override string Protocol
        {
            get
            {
                return "bicom:";
            }
        }

        public BiComProtocolManager(IResourceView resourceView) : base(resourceView)
        {

        }

        #region abstract methods
        /// <summary>
        /// Starts a read of id on each selected device; nothing is returned here.
        /// </summary>
        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            // Process line mode; if applicable
            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                // In line mode with no explicit target, the cameras of Targets are used.
                if (ioTarget == null)
                {
                    ioTarget = Targets;
                }
                foreach (Camera camera in ioTarget.Cameras)
                {
                    // Virtual lines are skipped, so their devices get no request for that line.
                    if (!camera.VirtualLine)
                    {
                        // For a multi-sensor camera the camera ID, cast to ushort, is set as
                        // ConfBicomCommandNumDescr, so camera ID 2 sends descriptor 2. Other
                        // cameras pass the options unchanged.
                        if (camera.Device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera)
                        {
                            camera.Device.ReadBiComValue(id, new ValueOptions(vo) { ConfBicomCommandNumDescr = (ushort)camera.ID });
                        }
                        else
                        {
                            camera.Device.ReadBiComValue(id, new ValueOptions(vo));
                        }
                    }
                }
            }

            // Normal; no line mode
            else
            {
                // Without line mode every device of the given target gets the read, or every
                // device of Targets when the target is null.
                foreach (IDevice device in ioTarget != null ? ioTarget.Devices : Targets.Devices)
                {
                    device.ReadBiComValue(id, new ValueOptions(vo));
                }
            }
        }

        /// <summary>
        /// Same selection of cameras and devices as LoadValue, but it writes val instead of
        /// reading.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            // Process line mode; if applicable
            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                if (ioTarget == null)
                {
                    ioTarget = Targets;
                }
                foreach (Camera camera in ioTarget.Cameras)
                {
                    if (!camera.VirtualLine)
                    {
                        if (camera.Device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera)
                        {
                            camera.Device.WriteBiComValue(id, val, new ValueOptions(vo) { ConfBicomCommandNumDescr = (ushort)camera.ID });
                        }
                        else
                        {
                            camera.Device.WriteBiComValue(id, val, new ValueOptions(vo));
                        }
                    }
                }
            }

            // Normal; no line mode
            else
            {
                foreach (IDevice device in ioTarget != null ? ioTarget.Devices : Targets.Devices)
                {
                    device.WriteBiComValue(id, val, new ValueOptions(vo));
                }
            }
        }
        #endregion
    }
}
