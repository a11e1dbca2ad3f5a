using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    /// <summary>
    /// Licensing state of the session: the products available for activation (by license name)
    /// and the system information files of the devices (by fingerprint), both filled from the
    /// licensing portal's answers, and the folder of the licensing files.
    /// </summary>
    public class CBSLicensing
    {
        /// <summary>
        /// License options by their bit number in the devices' license bit field. The bit numbers of
        /// these options are not known here: they lie past the 256 bits the devices report, so
        /// HasLicense answers "not licensed" for them.
        /// </summary>
        public enum CBSLicenseType
        {
            IVA_Pro_Context = 256,
            IVA_Pro_Tunnel = 257
        }

        public static CBSLicensing Instance { get; } = new CBSLicensing();

        public static string CBSLicensingPath => Config.GetPersonalPath() + "\\CBSLicensing";

        public Dictionary<string, List<CBSProduct>> AvailableProducts { get; } = new Dictionary<string, List<CBSProduct>>();

        public Dictionary<string, CBSSystemInfoFile> SystemInfoFiles { get; } = new Dictionary<string, CBSSystemInfoFile>();

        private CBSLicensing()
        {
        }

        public static string tr(string text)
        {
            return Translator.Translate("CBSLicensing", text);
        }

        /// <summary>
        /// Name of a license option known to the program, or null.
        /// </summary>
        public static string GetLicenseNameHardcoded(int license)
        {
            string name = Enum.GetName(typeof(CBSLicenseType), license);
            return name == null ? null : tr(name.Replace('_', ' '));
        }
    }

    /// <summary> A device's system information file for license activation. </summary>
    public class CBSSystemInfoFile
    {
        public string Fingerprint { get; set; }

        /// <summary> Content of the file as read from the device. </summary>
        public string JsonSource { get; set; }
    }

    /// <summary> Licensing data read from one device, to update the device database with. </summary>
    public class CBSUpdateItem
    {
        public Resources.Devices.IDevice Device { get; set; }
        public CBSSystemInfoFile SystemInfoFile { get; set; }
        public CBSLicensesInstalledInfo LicensesInstalledInfo { get; set; }
    }

    /// <summary> One installed license feature as the device reports it. </summary>
    public class CBSLicensesInstalledInfoFeature
    {
        public string FeatureName { get; set; }
        public string FeatureVersion { get; set; }
        public string AID { get; set; }
        public int LicType { get; set; }
        public DateTime? ValidUntil { get; set; }

        /// <summary> "key:value;" pairs, e.g. "prodName:IVA-Pro;". </summary>
        public string VendorInfo { get; set; }

        /// <summary> The prodName value of the vendor info, or an empty string. </summary>
        public string ProductName()
        {
            foreach (var pair in (VendorInfo ?? string.Empty).Split(';'))
            {
                int colon = pair.IndexOf(':');
                if (colon > 0 && pair.Substring(0, colon).Trim() == CBSLicensingJsonParser.NodeName.productName)
                    return pair.Substring(colon + 1).Trim();
            }
            return string.Empty;
        }
    }
}
