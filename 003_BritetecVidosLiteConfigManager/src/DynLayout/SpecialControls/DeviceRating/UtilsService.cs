/*
 * Aggregates per-device and per-certificate data for the rating rules in RatingMethods.
 * GetAuthModes ORs the auth-mode byte of all devices, so a mode enabled on any device shows in the
 * result. GetShortestKeys scans a CertificateInfo's validation results for the smallest RSA and EC
 * key sizes and counts the keys.
 */
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    class UtilsService
    {
        /// <summary>
        /// Returns aggregate value of BruteForceProfile.AuthModes in the list of devices
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static uint GetAuthModes(IEnumerable<IDevice> devices)
        {
            // An empty device list gives 0, which AuthMethods and BruteforceProtection read as
            // password authentication being off.
            uint res = 0;
            foreach (var device in devices)
            {
                // Devices at 0x630 or newer contribute byte 7 of the value, and only when the
                // array has at least 8 bytes. Older devices always contribute bit 0x1. Example:
                // one device with 0x02 and one older device give 0x03.
                if (device.SWVersionInt >= 0x630)
                {
                    var pwmodes = device.GetDeviceValue((RcpPlus.OpCode)0xbe30c30);
                    if (pwmodes != null)
                    {
                        var pd = pwmodes.GetByteArray(0);
                        if (pd != null && pd.Length >= 8)
                        {
                            res |= pd[7];
                        }
                    }
                }
                else
                {
                    res |= 1;// passwords
                }

            }
            return res;
        }

        /// <summary>
        /// Returns shortest RSA and ECC key sizes and key counts of the validated certificates
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="minRSA"></param>
        /// <param name="minECC"></param>
        public static void GetShortestKeys(CertificateInfo certInfo, out int minRSA, out int minECC, out int rsaCount, out int ecCount)
        {
            rsaCount = 0;
            ecCount = 0;
            // -1 marks a family with no key found, and the callers check for that before looking
            // up ratings.
            minECC = -1;
            minRSA = -1;
            // Results returns a copy taken under the CertificateInfo lock, so the loop runs over a
            // fixed set of results.
            foreach (var valRes in certInfo.Results)
            {
                var algorithmGroup = System.Security.Cryptography.CngAlgorithmGroup.Rsa;
                // Only the first certificate of each result is measured. A size of -1 skips that
                // result, and it is not counted.
                int keySize = SupportedKeyInfo.KeySizeFromCertificate(valRes.Certificates[0], out algorithmGroup);
                if (keySize != -1)
                {
                    if (algorithmGroup == System.Security.Cryptography.CngAlgorithmGroup.Rsa)
                    {
                        rsaCount++;
                        if ((minRSA == -1) || (minRSA > keySize))
                        {
                            minRSA = keySize;
                        }
                    }
                    // ECDiffieHellman and ECDsa keys both add to ecCount and share minECC.
                    // Example: EC keys of 384 and 256 bits give minECC 256 and ecCount 2.
                    if (algorithmGroup == System.Security.Cryptography.CngAlgorithmGroup.ECDiffieHellman)
                    {
                        ecCount++;
                        if ((minECC == -1) || (minECC > keySize))
                        {
                            minECC = keySize;
                        }
                    }
                    if (algorithmGroup == System.Security.Cryptography.CngAlgorithmGroup.ECDsa)
                    {
                        ecCount++;
                        if ((minECC == -1) || (minECC > keySize))
                        {
                            minECC = keySize;
                        }
                    }
                }
            }
        }
    }
}
