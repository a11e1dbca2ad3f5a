/*
 * A device type whose browser link carries a daily session key, and which reports its initial
 * values as received without reading anything. DeviceDiscoveryURL copies the device URL and
 * appends "?" plus the key that GenerateSessionKey derives from the current UTC date. The link
 * therefore changes once per UTC day.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class GartevoDevice : VsdkDevice
    {

        public override DeviceClassType DeviceClassType { get { return DeviceClassType.Gartevo; } }

        public override Url DeviceDiscoveryURL //string LinkToBrowser
        {
            get
            {
                // Works on a clone so that setting the suffix leaves URL itself unchanged.
                Url DeviceDiscoveryURL = URL.Clone();    
                DeviceDiscoveryURL.Suffix = "?" + GenerateSessionKey(); // CM link to gartevo device
                return DeviceDiscoveryURL;
            }
        }

        public GartevoDevice(DeviceType type, string name, Url url) : base(type, name, url)
        {
            IconSet = IconIndexSet.Divar;
            m_progID = "GCA.VIP.DeviceProxy";     
        }

        /// <summary>
        /// Only the GARTEVO type maps to a key; any other type gets an empty string.
        /// </summary>
        public override string GetHwSwKey()
        {
            switch (Type)
            {
                case DeviceType.GARTEVO:
                    return "DIVAR_IP_GARTEVO";
            }
            return "";
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            // No device reads happen, and mode and sync are ignored. The event is raised at once,
            // so callers waiting for initial values can go on.
            SendInitialValuesReceivedEvent();
        }

        private string GenerateSessionKey()//Hash the actual UTC date
        {
            // The hex MD5 digest of the actual UTC date and a fixed suffix is appended to the url of the device
            MD5 md5 = MD5.Create();
            // The input is 12 bytes: the year's high byte, the year's low byte, the month, the
            // day, then eight zero bytes. The time of day is not part of the key.
            byte[] lb_Input = new byte[12];
            DateTime date = DateTime.UtcNow;
            lb_Input[0] = (byte)((UInt16)date.Year >> 8);
            lb_Input[1] = (byte)date.Year;
            lb_Input[2] = (byte)date.Month;
            lb_Input[3] = (byte)date.Day;
            lb_Input[4] = (byte)0x00;
            lb_Input[5] = (byte)0x00;
            lb_Input[6] = (byte)0x00;
            lb_Input[7] = (byte)0x00;
            lb_Input[8] = (byte)0x00;
            lb_Input[9] = (byte)0x00;
            lb_Input[10] = (byte)0x00;
            lb_Input[11] = (byte)0x00;

            byte[] lb_Digest = md5.ComputeHash(lb_Input);
            string lstr_Session = "";
            foreach (byte b in lb_Digest)
            {
                // Each of the 16 digest bytes becomes two uppercase hex digits, giving a
                // 32-character key.
                lstr_Session += string.Format("{0:X2}", b);
            }
            return lstr_Session;
        }
    }
}
