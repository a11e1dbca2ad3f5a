/*
 * Builds app records and license-quantity records from XML by walking the direct children of a
 * root node. Each recognised child's text is copied into a property. Matching uses LocalName, so
 * namespace prefixes do not affect which case is taken. Unknown children are skipped, and a
 * missing child leaves its default: an empty string, an empty list or zero. The setters are
 * private, so the two Parse methods are the only code that fills these objects.
 */
using System.Collections.Generic;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
    public class SSAppInfo
    {
        public string Name { get; private set; } = "";

        public string AppId { get; private set; } = "";

        public string Icon { get; private set; } = "";

        public string Description { get; private set; } = "";

        public List<string> Screenshots { get; private set; } = new List<string>();

        public string Author { get; private set; } = "";

        public string VersionName { get; private set; } = "";

        public string VersionCode { get; private set; } = "";

        public string LastUpdated { get; private set; } = "";

        public string DetailUrl { get; private set; } = "";

        public string Permissions { get; private set; } = "";


        /// <summary>
        /// Reads only the root's immediate children, not deeper descendants, except inside
        /// screenshots. When a scalar element repeats, the last one wins, because each match
        /// overwrites the property.
        /// </summary>
        public static SSAppInfo Parse(XmlNode nodeRoot)
        {
            SSAppInfo appInfo = new SSAppInfo();

            foreach (XmlNode nodeChild in nodeRoot.ChildNodes)
            {
                // LocalName is case-sensitive here, so "Name" would not match "name" and would be
                // skipped.
                switch (nodeChild.LocalName)
                {
                    case "name":
                        appInfo.Name = nodeChild.InnerText;
                        break;

                    case "appId":
                        appInfo.AppId = nodeChild.InnerText;
                        break;

                    case "icon":
                        appInfo.Icon = nodeChild.InnerText;
                        break;

                    case "description":
                        appInfo.Description = nodeChild.InnerText;
                        break;

                    // Entries are appended rather than replaced. Two screenshots elements
                    // therefore add up in one list, e.g. two and three children give five entries.
                    case "screenshots":
                        // Each child node adds its text, whatever the child's element name.
                        foreach (XmlNode nodeScreenshot in nodeChild.ChildNodes)
                        {
                            appInfo.Screenshots.Add(nodeScreenshot.InnerText);
                        }
                        break;

                    case "author":
                        appInfo.Author = nodeChild.InnerText;
                        break;

                    case "versionName":
                        appInfo.VersionName = nodeChild.InnerText;
                        break;

                    case "versionCode":
                        appInfo.VersionCode = nodeChild.InnerText;
                        break;

                    case "lastUpdated":
                        appInfo.LastUpdated = nodeChild.InnerText;
                        break;

                    case "detailUrl":
                        appInfo.DetailUrl = nodeChild.InnerText;
                        break;

                    case "permissions":
                        appInfo.Permissions = nodeChild.InnerText;
                        break;
                }
            }

            return appInfo;
        }
    }

    public class SSLicenseQuantities
    {
        public string AppId { get; private set; } = "";

        public string LicenseType { get; private set; } = "";

        public int CountFree { get; private set; } = 0;

        public int CountUsed { get; private set; } = 0;

        /// <summary>
        /// Uses the same child walk as SSAppInfo.Parse. Counts stay 0 when their elements are
        /// absent.
        /// </summary>
        public static SSLicenseQuantities Parse(XmlNode nodeRoot)
        {
            SSLicenseQuantities licenseQuantities = new SSLicenseQuantities();

            foreach (XmlNode nodeChild in nodeRoot.ChildNodes)
            {
                switch (nodeChild.LocalName)
                {
                    // The element is named applicationId, but its text goes into AppId.
                    case "applicationId":
                        licenseQuantities.AppId = nodeChild.InnerText;
                        break;

                    case "licenseType":
                        licenseQuantities.LicenseType = nodeChild.InnerText;
                        break;

                    case "countFree":
                        // Conversion of the count text is left to GuardedConvert.ToInt32, and its
                        // result is stored as is.
                        licenseQuantities.CountFree = GuardedConvert.ToInt32(nodeChild.InnerText);
                        break;

                    case "countUsed":
                        licenseQuantities.CountUsed = GuardedConvert.ToInt32(nodeChild.InnerText);
                        break;
                }
            }

            return licenseQuantities;
        }
    }
}
