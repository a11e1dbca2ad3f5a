/*
 * Produces GUID text for devices and their cameras. FormatGUID(string) normalizes 32 hex digits
 * into lower-case 8-4-4-4-12 form, and GuidFromStringHash derives a repeatable GUID from any text
 * by SHA-256. The device overload chooses among the device's own GUID, the supplied overrides and
 * a hash of the device's UuidHashBase. The camera overload hashes the device result together with
 * the camera ID, so the same inputs always give the same camera GUID.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class GuidTools
    {
        /// <summary>
        /// Based positions of characters (char '-' is index 8, 13, 18, 23. This is not part of array) 
        /// Example for input 7d9c65dff61f41c6ac7b73a316308fc9
        ///         7d9c65df f61f 41c6 ac7b 73a316308fc9 
        /// </summary>
        static readonly int[] GUIDpositions = { 8, 4, 4, 4, 12 };


        /// <summary>
        /// Expecting 32 characters (numbers are 0-9, a-f and A_F)
        /// Example for input 7d9c65dff61f41c6ac7b73a316308fc9 is 7d9c65df-f61f-41c6-ac7b-73a316308fc9
        /// </summary>
        public static string FormatGUID(string guid)
        {
            if (IsDeviceGuidValid(guid) == false)
            {
                return guid;
            }

            // Dashes are dropped wherever they are, and hex beyond the first 32 digits is cut off,
            // so 34 hex digits lose their last two.
            string guidWoSeparator = guid.Replace("-", string.Empty);
            if (guidWoSeparator.Length < 32)
            {
                return guid;
            }
            guidWoSeparator = guidWoSeparator.Substring(0, 32).ToLower();
            string[] format = new string[GUIDpositions.Length];
            int index = 0;

            for (int i = 0; i < GUIDpositions.Length; i++)
            {
                format[i] = guidWoSeparator.Substring(index, GUIDpositions[i]);
                index += GUIDpositions[i];
            }

            return string.Join("-", format);
        }

        public static string FormatGUID(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, string baseGuid = null, string xmlDetailsGuid = null)
        {
            // The device's own GUID is returned as stored, without re-formatting, when no override
            // is passed and it is valid hex. An xmlDetailsGuid override wins over baseGuid.
            if (baseGuid == null && xmlDetailsGuid == null && IsDeviceGuidValid(device.GUID))
            {
                return device.GUID;
            }

            if (xmlDetailsGuid != null)
            {
                return GuidTools.FormatGUID(xmlDetailsGuid);
            }
            else if (baseGuid != null) // baseGuid as string (not hash!) for MIC devices from detail XMLs

            {
                Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue device_guid_Base = device.GetDeviceValue(2850);
                if (device_guid_Base != null)
                {
                    // A device value of at least 16 bytes replaces the passed baseGuid text; a
                    // shorter or missing value falls back to baseGuid unchanged.
                    byte[] baseGuidBa = device_guid_Base.GetByteArray(0);
                    if (baseGuidBa == null || baseGuidBa.Length < 16)
                    {
                        return baseGuid;
                    }
                    return GuidTools.FormatGUID(ConvertArray.ToBinAscii(baseGuidBa));
                }
                else
                {
                    return baseGuid;
                }
            }
            else
            {
                return GuidFromStringHash(device.UuidHashBase);
            }
        }

        internal static string GuidFromStringHash(string input)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The first 16 of the 32 SHA-256 bytes become the GUID. The Guid byte constructor
                // reads its first three fields little-endian, so the text does not show the hash
                // bytes in order. ToString gives the lower-case 36-character form with dashes.
                var computedHash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                var guidData = new byte[16];
                Array.Copy(computedHash, guidData, 16);
                Guid guidFromGuidData = new Guid(guidData);
                return guidFromGuidData.ToString();
            }
        }

        /// <summary>
        /// Calculates the guid based on the base guid and the index of one camera 
        /// </summary>
        /// <returns></returns>
        internal static string FormatGUID(Britetec.VidosLite.ConfigManager.Resources.Devices.ISubDevice camera)
        {
            string baseGuid = FormatGUID(camera.Device, null, null);
            // Example: a base GUID 7d9c65df-f61f-41c6-ac7b-73a316308fc9 and a camera ID shown as 3
            // hash the text 7d9c65df-f61f-41c6-ac7b-73a316308fc9-3.
            var s = string.Format(
                string.Format("{0}-{1}", baseGuid, camera.ID));
            return GuidFromStringHash(s);
        }

        private static bool IsDeviceGuidValid(string guid)
        {
            if (String.IsNullOrEmpty(guid) == true)
            {
                return false;
            }

            // The length check counts dashes, so 28 hex digits with 4 dashes pass here;
            // FormatGUID(string) then rejects them with its own 32-digit check.
            if (guid.Length < 32)
            {
                return false;
            }

            string guidWoSeparator = guid.Replace("-", string.Empty);

            if (guidWoSeparator.All(c => (c >= '0' && c <= '9') || ((c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))) == false)
            {
                return false;
            }

            return true;
        }

    }
}
