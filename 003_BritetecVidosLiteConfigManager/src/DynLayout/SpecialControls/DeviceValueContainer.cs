using System.Collections.Generic;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    // Hilfsklasse für alle Geräte-Werte
    public class DeviceValueContainer
    {
        /// <summary>
        /// 0xFF is the initial value until a template scenario is assigned; the getter and setter
        /// only pass the field through.
        /// </summary>
        public byte TemplateScenario
        {
            get => m_scenario;
            set => m_scenario = value;
        } // Für VCA-Template-Anzeige

        /// <summary>
        /// VCA Template Scenario
        /// </summary>
        private byte m_scenario = 0xFF;

        public Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.LockState ConfigLockState; // Salve-Lock-Anzeige, für VCA

        public byte ViprocMode;
        public uint ViprocId;
        public string ViprocDllName = ""; //needed for deeper filtering of the algorithms e.g. fidgetDetection

        public int NumberOfViprocConfigs; // Viproc Profiles count
        /// <summary>
        /// Starts at 10 so a usable count exists before the constructor decides; the constructor
        /// always overwrites it, with 10, 16 or 32.
        /// </summary>
        public int ViprocModeProfilesCount = 10; //we need to support at least 10 viproc profiles, even when number of profiles is not supported
        public TaggedValues ListOfViprocScenes; // Viproc Scenes from Camera, only for VCA
        public Dictionary<int, string> ViprocScenes; // Viproc Scenes from the VCA Template File, only for VCA

        public DeviceValueContainer(TabPageVideo parent, IDevice device)
        {
            // New Models with 10 profiles
            switch (device.Type)
            {
                // The listed models are fixed at 10 profiles regardless of firmware; every other
                // type is decided by firmware version below.
                case DeviceType.CR450Mx1:
                case DeviceType.CR450Mx2:
                case DeviceType.CR425M:
                case DeviceType.CR425M4K:
                case DeviceType.CR462M:
                case DeviceType.CR462M4K:
                case DeviceType.CR560M:
                case DeviceType.CR560M4K:
                case DeviceType.CR560Mx1:
                case DeviceType.CR560Mx2:
                    ViprocModeProfilesCount = 10;
                    break;
                default:
                {
                    // && binds tighter than ||, so this reads (>= 1922 and < 2048) or >= 2096.
                    // Firmware 2048 to 2095 therefore gets 16 profiles, like anything below 1922.
                    if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1922u) &&
                        RcppUtil.IsDeviceFirmwareVersion(device, "<", 2048u) ||
                        RcppUtil.IsDeviceFirmwareVersion(device, ">=", 2096u))
                        ViprocModeProfilesCount = 32;
                    else
                        ViprocModeProfilesCount = 16;
                    break;
                }
            }
        }
    }
}
