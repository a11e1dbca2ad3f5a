/*
 * A contract for one device discovery, started with Start and signalled through done. Afterwards
 * it exposes the URL, the type, hardware and software versions, the MAC address, the unit name,
 * capabilities, camera names keyed by int, the authentication state, Result and ErrorMsg.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Net
{    
    public interface IDeviceDiscovery
    {
        event DeviceDiscovery.DoneEvent done;

        Url URL { get; }
        DeviceType Type { get; set; }
        string HwVersion { get; }
        string SwVersion { get; }
        /// <summary>
        /// MacAddress, UnitName and Type have setters; the other reported values are read-only.
        /// </summary>
        string MacAddress { get; set; }
        string UnitName { get; set; }
        string Manufacturer { get; }
        ConfCapabilityList DeviceCapability { get; }
        Dictionary<int, string> CameraName { get; }
        bool AuthenticationValid { get; }
        DeviceDiscovery.ResultEn Result { get; }
        string ErrorMsg { get; }
        string GUID { get; }

        void Dispose();
        void Start();
    }
}
