/*
 * Serves the "dev:" property identifiers by reading values straight off device objects rather than
 * through device commands. LoadValue builds one string per device in the target and sends it
 * through a per-device ValueOptions response; when no target is given it uses the resource view's
 * targets. SaveValue accepts only the password identifier. It writes the password into each
 * device's URL, reloads the devices' initial values, and answers each device once that reload
 * calls back. Any other identifier gets a "Not supported" response per device.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class DevicePropertyProtocolManager : ProtocolManager
    {
        public override string Protocol { get { return "dev:"; } }
        /// <summary>
        /// Mask returned in place of a stored password, so LoadValue never hands out the real
        /// value.
        /// </summary>
        private const string DefualtPassword = "********";

        public DevicePropertyProtocolManager(IResourceView resourceView)
            : base(resourceView)
        { }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget target, IDynControl dynControl = null)
        {
            // Both flags are set on vo before the per-device ValueOptions are built from it.
            vo.IsReadOperation = true;

            if (target == null)
            {
                target = m_resourceView.Targets;
            }

            vo.CommandID = id;

            foreach (IDevice device in target.Devices)
            {
                ValueOptions propertyValueOptions = new ValueOptions(vo);
                propertyValueOptions.Device = device;
                var returnValue = new System.Text.StringBuilder();
                // The if-blocks compare ignoring case, so "DEV:GUID" matches too, while the switch
                // below matches exact case only. An identifier that matches nothing still produces
                // a response, with an empty string.
                if (string.Compare("dev:SerialNumber", id, true) == 0)
                {
                    returnValue.Append(device.SerialNumber);
                }
                if (string.Compare("dev:GUID", id, true) == 0)
                {
                    returnValue.Append(device.GUID);
                }
                if (string.Compare("dev:NTCIP", id, true) == 0)
                {
                    ConfDeviceCapabilities conf;
                    // NTCIP is "1" only when RCPP capabilities are available and report NTCIP;
                    // otherwise it is "0".
                    returnValue.Append(device.Capabilities.TryGetRcpp(out conf) && conf.NTCIP ? 1 : 0);
                }
                if (string.Compare("dev:firmware", id, true) == 0)
                {
                    returnValue.Append(((IDeviceBase)device).SWVersion);
                }
                if (string.Compare("dev:firmwareHR", id, true) == 0)
                {
                    // Prefers the human-readable firmware string from the RCPP device class;
                    // devices without one fall back to the raw SWVersion.
                    if (device.RcppDeviceClass != null)
                    {
                        returnValue.Append(device.RcppDeviceClass.SWVersionHR);
                    }
                    else
                    {
                        returnValue.Append(((IDeviceBase)device).SWVersion);
                    }
                }
				if (string.Compare("dev:macAddress", id, true) == 0)
				{
					returnValue.Append(device.MacAddress);
				}
				if (string.Compare("dev:password", id, true) == 0)
				{
					// Only reveals whether a password is stored: the result is empty when none is
					// stored and the eight-asterisk mask otherwise.
					if (((IDeviceBase)device).URL.SecurePassword.Length == 0)
					{
						returnValue.Append("");
					} 
					else
					{
						returnValue.Append(DevicePropertyProtocolManager.DefualtPassword);
					} 
				}
				switch (id)
                {
                    case "dev:platformType":
                        ConfDeviceCapabilities conf;
                        // Without RCPP capabilities the platform type is left empty.
                        if (!device.Capabilities.TryGetRcpp(out conf)) break;
                        returnValue.Append(conf.PlatformType.ToString());
                        break;
                    case "dev:deviceType":
                        returnValue.Append(((IDeviceBase)device).TypeStringOEM);
                        break;
                    case "dev:deviceTypeAndPlatform":
                        // ONVIF devices give "Manufacturer TypeString"; all others give
                        // "TypeString (PlatformGuiString)".
                        if (device is OnvifDevice)
                        {
                            OnvifDevice s = device as OnvifDevice;
                            returnValue.Append(s.Manufacturer);
                            returnValue.Append(" ");
                            returnValue.Append(s.TypeStringOEM);
                        }
                        else
                        {
                            returnValue.Append(((IDeviceBase)device).TypeStringOEM);
							returnValue.Append(" (");
							returnValue.Append(device.TypeInfo.PlatformGuiString);
							returnValue.Append(")");
						}
						break;
                }
                // One response per device, so a target with three devices answers three times.
                propertyValueOptions.SendResponse(returnValue.ToString(), null);
            }
        }

        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            vo.IsReadOperation = false;

            if (ioTarget == null)
            {
                ioTarget = m_resourceView.Targets;
            }

            vo.CommandID = id;

            foreach (IDevice device in ioTarget.Devices)
			{
				// This is an exact, case-sensitive match, unlike the comparisons in LoadValue. A
				// null val clears the password.
				if (id == "dev:password")
				{
					IDeviceBase dvc = (IDeviceBase)device;
					dvc.URL.Password = (val != null) ? val.ToString() : null;
				}
				else
				{
					ValueOptions propertyValueOptions = new ValueOptions(vo);
					propertyValueOptions.IsReadOperation = false;
					propertyValueOptions.CommandID = id;
					propertyValueOptions.ErrorMessage = "Not supported";

					propertyValueOptions.SendResponse(null, null);
				}
			}
			// Password responses are held back until the initial values have been reloaded after
			// every password is set. The callback does not consult its success flag, so every
			// device gets the same null response either way.
			if (id == "dev:password")
			{
				DeviceManager.InitialValuesReceivedEvent initialValuesReceivedEventHandler = delegate (bool success)
				{
					foreach (IDevice device in ioTarget.Devices)
					{
						ValueOptions propertyValueOptions = new ValueOptions(vo);
						propertyValueOptions.IsReadOperation = false;
						propertyValueOptions.CommandID = id;

						propertyValueOptions.SendResponse(null, null);
					}
					return;
				};

				DeviceManager.LoadInitialValues(ioTarget.Devices, LoadInitialValuesMode.All, initialValuesReceivedEventHandler);
			}
		}
	}
}
