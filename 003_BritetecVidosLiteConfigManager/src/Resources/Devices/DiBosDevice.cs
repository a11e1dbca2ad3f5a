/*
 * Builds a VsdkDevice for DiBos: at construction it sets the Divar icon set and stores a program
 * ID string, and it reports the DiBos device class.
 */
using System;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DiBosDevice : VsdkDevice
    {
        public DiBosDevice( DeviceType type, string name, RcppTools.Url url )
            : base( type, name, url )
        {
            IconSet = IconIndexSet.Divar;
            m_progID = "GCA.DiBos.DeviceProxy";
        }

        public override DeviceClassType DeviceClassType
        {
            get { return DeviceClassType.DiBos; }
        }

        public override string GetHwSwKey()
        {
            // Only the two DiBos firmware update package types yield the key "DiBos8", and every
            // other type gets an empty string.
            if ( Type != DeviceType.DiBos8_FirmwareUpdatePackage && Type != DeviceType.DiBos_FirmwareUpdatePackage )
            {
                return "";
            }
            else
            {
                return "DiBos8";
            }
        }
    }
}
