/*
 * Reads an app license from an XML element and writes it back as an SxSTLicense element; Parse
 * fills the three properties, and ToXML builds the markup from them.
 */
using System.Security;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
    /// <summary>
    /// The license of an app for one device, as the store lists it; saved as a license file
    /// (root element SxSTLicense) that the device upload reads the licenseToken from.
    /// </summary>
    public class SSLicensesOfAnApp
    {
        public string DeviceId { get; set; } = string.Empty;
        public string AppId { get; set; } = string.Empty;
        public string LicenseToken { get; set; } = string.Empty;

        /// <summary>
        /// Children are matched by local name, so namespace prefixes don't matter. Unknown elements
        /// are skipped, missing ones keep the empty default, and a repeated name keeps the last
        /// text.
        /// </summary>
        public static SSLicensesOfAnApp Parse(XmlNode nodeRoot)
        {
            SSLicensesOfAnApp license = new SSLicensesOfAnApp();
            foreach (XmlNode nodeChild in nodeRoot.ChildNodes)
            {
                switch (nodeChild.LocalName)
                {
                    case "deviceId":
                        license.DeviceId = nodeChild.InnerText;
                        break;
                    case "appId":
                    // Either name fills AppId; when both appear, the later one wins.
                    case "applicationId":
                        license.AppId = nodeChild.InnerText;
                        break;
                    case "licenseToken":
                        license.LicenseToken = nodeChild.InnerText;
                        break;
                }
            }
            return license;
        }

        public string ToXML()
        {
            // Escape turns markup characters into entities, so Parse's InnerText gets the original
            // values back.
            return "<SxSTLicense>"
                + "<deviceId>" + SecurityElement.Escape(DeviceId) + "</deviceId>"
                + "<appId>" + SecurityElement.Escape(AppId) + "</appId>"
                + "<licenseToken>" + SecurityElement.Escape(LicenseToken) + "</licenseToken>"
                + "</SxSTLicense>";
        }
    }
}
