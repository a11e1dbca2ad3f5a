/*
 * Sends one list of device requests to each given device. With a single device the list is shared;
 * with several, each device gets its own clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifRequest
    {
        public static void RequestInOwnThread(List<DeviceValueRequest> requests, IEnumerable<IDevice> devices)
        {
            // With one device the original request objects are sent unchanged.
            bool canSplitRequests = (devices.Count() > 1);

            foreach (IDevice device in devices)
            {
                List<DeviceValueRequest> deviceRequests = requests;

                if (canSplitRequests)
                {
                    deviceRequests = new List<DeviceValueRequest>();

                    // Clone requests
                    foreach (DeviceValueRequest request in requests)
                    {
                        DeviceValueRequest clone = request.Clone();
                        // VOOnvif options are rebuilt as VOOnvif, so the clone keeps the
                        // ONVIF-specific options type.
                        if (request.ValueOptions is VOOnvif)
                        {
                            clone.ValueOptions = new VOOnvif(request.ValueOptions as VOOnvif);

                        }
                        else
                        {
                            request.ValueOptions = new ValueOptions(clone.ValueOptions);
                        }
                        deviceRequests.Add(clone);
                    }
                }

                device.RequestAsync(deviceRequests);
            }
        }
    }
}
