/*
 * Builds the text shown for each device-rating entry. Each public method takes an Entry, reads
 * values from its devices, reduces them across devices to one combined result, and returns a
 * display string. Version and cipher text comes from per-device values or connection info, checked
 * against the SSLRating tables. Certificate text comes from a CertificateInfo held in a
 * GenericEntry and is read under a lock on it. Authentication text goes through UtilsService and
 * Text.FromStatus. Fixed phrases pass through tr, which translates them with this class's name as
 * context.
 */
using System.Linq;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    class TextMethods
    {
        public static string tr(string text)
        {
            return Translator.Translate(nameof(TextMethods), text);
        }

        /// <summary>
        /// Subtracts 0x0100 and prints what remains as the minor number, so 0x0102 gives "TLS 1.2".
        /// </summary>
        public static string FormatTLS(ushort version)
        {
            return string.Format("TLS 1.{0}", version - 0x0100);
        }

        public static string Cyphers(Entry se)
        {
            // Starts at 0x0103 and keeps the lowest value any device reports. With no device
            // values the text is "TLS 1.3", and devices reporting 0x0102 and 0x0101 give "TLS
            // 1.1".
            ushort minVersion = 0x0103;
            foreach (IDevice dev in se.Devices)
            {
                var cipherlist = dev.GetDeviceValue(OpCodes.TLSVersion);
                // Devices with no TLSVersion value are skipped and do not lower the minimum.
                if (cipherlist != null)
                {
                    var vers = cipherlist.GetUInt16(0);
                    if (cipherlist != null && minVersion > vers)
                        minVersion = vers;
                }
            }
            return FormatTLS(minVersion);
        }

        public static string ConnectionCyphers(Entry entry)
        {
            // -1 means nothing has been seen yet. With no devices both stay -1 and the "not
            // secure" message is returned.
            int protocol = -1;
            int cipher = -1;
            foreach (IDevice dev in entry.Devices)
            {
                int dev_protocol = dev.RcppDeviceClass.Client.getInfo((int)Britetec.VidosLite.ConfigManager.SecurityHelper.RCPTLS.INFO_PROTOCOL_VERSION);
                // The lowest protocol code among the devices wins. For example, 0x0303 and 0x0301
                // give 0x0301, which is shown as "TLS 1.0".
                if (protocol == -1 || protocol > dev_protocol)
                    protocol = dev_protocol;
                int dev_cipher = dev.RcppDeviceClass.Client.getInfo((int)Britetec.VidosLite.ConfigManager.SecurityHelper.RCPTLS.INFO_CHIPHER_SUITE);
                if (cipher == -1)
                    cipher = dev_cipher;
                else
                {
                    DeviceRating rating_a = DeviceRating.Unknown;
                    DeviceRating rating_b = DeviceRating.Unknown;
                    // The first device's cipher is kept unless a later cipher and the current one
                    // both have ratings and the later rating compares lower in DeviceRating order.
                    // If either cipher has no rating, the current choice stays.
                    if (SSLRating.CipherSuitesRating.TryGetValue((SSLRating.CipherSuites)dev_cipher, out rating_b) &&
                        SSLRating.CipherSuitesRating.TryGetValue((SSLRating.CipherSuites)cipher, out rating_a))
                    {
                        if (rating_b < rating_a)
                            cipher = dev_cipher;
                    }
                }
            }
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            if (protocol != -1)
            {
                string protname;
                if (SSLRating.SSL_Protocol.TryGetValue((SSLRating.Protocol)protocol, out protname))
                    result.Append(protname);
            }
            if (cipher != -1)
            {
                if (result.Length > 0)
                    result.Append(" ");
                // The text is the name of the CipherSuites member for the code, joined to the
                // protocol name by a space.
                result.Append(System.Enum.GetName(typeof(SSLRating.CipherSuites), cipher));
            }
            if (result.Length == 0)
                return tr("Connection is not secure.");
            return result.ToString();
        }

        public static string Certificates(Entry entry)
        {
            // Only an entry built as GenericEntry<CertificateInfo> carries certificate data; any
            // other entry gives an empty string.
            GenericEntry<CertificateInfo> info = (entry as GenericEntry<CertificateInfo>);
            if (info == null)
                return string.Empty;
            System.Text.StringBuilder sb = new StringBuilder();
            // Every read of Info happens under a lock on it, and the early returns release that
            // lock.
            lock (info.Info)
            {
                if (!info.Info.Initialized)
                    return string.Empty;
                if (info.Info.TotalCertificates == 0)
                    return tr("No certificates.");
                var minimalEC = -1;
                var minimalRSA = -1;
                var hasRSA = 0;
                var hasECC = 0;
                UtilsService.GetShortestKeys(info.Info, out minimalRSA, out minimalEC, out hasRSA, out hasECC);
                // With a single result, each key kind is printed if its presence count is
                // positive. With several results, the "Weakest" lines are printed only for sizes
                // that are not -1.
                if (info.Info.Results.Count == 1)
                {
                    if (hasRSA > 0)
                        sb.AppendLine(string.Format("RSA {0}", minimalRSA));
                    if (hasECC > 0)
                        sb.AppendLine(string.Format(tr("Elliptic Curve P{0}"), minimalEC));
                }
                else
                {
                    if (minimalEC != -1)
                        sb.AppendLine(string.Format(tr("Weakest EC key: P{0}"), minimalEC));
                    if (minimalRSA != -1)
                        sb.AppendLine(string.Format(tr("Weakest RSA key: {0} bits"), minimalRSA));
                }
                // At most one untrusted line is added, however many results are NotTrusted, and it
                // has no trailing newline.
                foreach (var res in info.Info.Results)
                {
                    if (res.TrustLevel == TrustLevel.NotTrusted)
                    {
                        sb.Append(tr("Untrusted certificate used."));
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        public static string BrutforceProtection(Entry se)
        {
            uint authmodes = UtilsService.GetAuthModes(se.Devices);
            // Firmware at or above 1584, as reported by GetMinimalFirmwareVersion for all the
            // entry's devices, counts as having a retry limit.
            bool has_auth_retry_limit = RcppUtil.GetMinimalFirmwareVersion(se.Devices) >= 1584;
            bool has_auth_nonce = (authmodes & 1u) != 0;
            // Enabled unless bit 0 of the auth modes is set and the firmware is below 1584. For
            // example, modes 1 with firmware 1500 gives Disabled, and modes 0 gives Enabled at any
            // firmware.
            return Text.FromStatus(!has_auth_nonce || has_auth_retry_limit ? ServiceStatusEnum.Enabled : ServiceStatusEnum.Disabled);
        }
        public static string Auth8021x(Entry se)
        {
            ServiceStatusEnum result = ServiceStatusEnum.Unknown;
            foreach (IDevice dev in se.Devices)
            {
                var EAPOL = dev.GetDeviceValue(OpCodes.Auth802_1x);
                ushort EAPOL_Value = 0;
                // A device with no value counts as 0, that is Disabled; only the first byte of the
                // value is read.
                if (EAPOL != null)
                    EAPOL_Value = EAPOL.GetByte(0);
                ServiceStatusEnum dev_value_en = (EAPOL_Value != 0 ? ServiceStatusEnum.Enabled : ServiceStatusEnum.Disabled);
                // If every device agrees, their common status is returned. The first disagreement
                // sets Multiple and stops the loop, and no devices at all leaves Unknown.
                if (result == ServiceStatusEnum.Unknown)
                    result = dev_value_en;
                else if (result != dev_value_en)
                {
                    result = ServiceStatusEnum.Multiple;
                    break;
                }
            }
            return Text.FromStatus(result);
        }
        public static string AuthMethods(Entry se)
        {
            uint authmodes = UtilsService.GetAuthModes(se.Devices);
            // ConfUserAuthMode turns the combined auth-mode bitmask into text.
            return ConfUserAuthMode.GetAuthModes(authmodes);
        }
    }
}
