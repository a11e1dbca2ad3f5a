/*
 * Turns a device-detail XML reply into a flat set of public fields and can recover from truncated
 * or malformed text. ParseXmlDeviceDetails loads the text. If the text looks cut off or fails to
 * load, TryParseBrokenXML pulls each element named in NodeName out of the raw text and rebuilds a
 * minimal root/device document. The first child of the root element is then walked, each known
 * child name fills one field, and failed number conversions leave defaults. ProductID, BicomID and
 * possibly VariantID are derived from the 24-character DeviceTypeIDs string. The other
 * constructors only keep raw text or copy values from an AutodetectItem.
 */
using System;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class XmlDeviceDetails : IDisposable
    {
        #region DIVAR_5000
        /// <summary>
        /// Set from the sntp element through Convert.ToBoolean, so only text such as "true" or
        /// "False" is accepted. Other text is logged and leaves false.
        /// </summary>
        public bool SntpTimeServer;
        #endregion

        /// <summary>
        /// Xml string which represents the detail information of 
        /// the device and should be parsed to fill out rest of the properties
        /// of the instance. 
        /// </summary>
        public string RawXmlString;

        /// <summary>
        /// Used when the reply has no RCPPort element that converts; a parsed 0 makes
        /// RCPPortEnabled false.
        /// </summary>
        public ushort RCPPort = 1756;

        // deprecated
        public ushort HTTPPort = 80;
        /// <summary>
        /// The enabled flags below are recomputed only when the matching port element converts. The
        /// AutodetectItem constructor changes the ports but not these flags.
        /// </summary>
        public ushort HTTPSPort = 443;
        public bool HTTPPortEnabled = true;
        public bool HTTPSPortEnabled = true;

        /// <summary>
        /// Default 1, replaced only by a managedRecordingInstance element that converts to an int.
        /// </summary>
        public int ManagedRecordingInstance = 1;

        /// <summary>
        /// Derived rather than stored: false exactly when RCPPort is 0.
        /// </summary>
        public bool RCPPortEnabled
        {
            get { return (RCPPort != 0); }
        }

        public string DeviceGUID;

        public string IpAddressV4;
        public string IpAddressV6;

        public string HWVersion;
        public string SWVersion;
        public string UnitName;

        public string DeviceType;
        public string DeviceTypeGUI;

        /// <summary>
        /// Filled by submodelType and, when DeviceTypeIDs has 24 characters, by its middle eight
        /// hex digits. Whichever of those elements comes later in the reply decides the value.
        /// </summary>
        public uint VariantID;

        /// <summary>
        /// A new instance is created for each parsed reply, and ClusterMember and ClusterMemberMAC
        /// elements are added to it in document order.
        /// </summary>
        public ClusterGroupSettings ClusterGroupSettings;

        public uint ClusterID;

        public string UnitSubnetMask;
        public string UnitGatewayIp;

        public string PhysAddress;
        public int DHCP;

        /// <summary>
        /// True unless a parsed Flags value has bit 0 set.
        /// </summary>
        public bool FlagConfigured = true;

        /// <summary>
        /// Stays 0 when the reply carries 65535 or text that does not convert.
        /// </summary>
        public UInt16 CameraFrontendID;

        /// <summary>
        /// Read as 24 hex digits in three 8-digit groups: characters 0-7 feed ProductID, 8-15
        /// VariantID and 16-23 BicomID.
        /// </summary>
        public string DeviceTypeIDs;

        /// <summary>
        /// Product ID taken from the device type IDs. 
        /// </summary>
        public uint ProductID
        {
            get
            {
                // Any other length gives 0, and so do non-hex digits, because TryParse sets val to
                // 0 on failure. Example: "0000001A00000002000000FF" gives ProductID 26.
                if (string.IsNullOrWhiteSpace(this.DeviceTypeIDs) || (this.DeviceTypeIDs.Length != 24))
                    return 0;

                uint val = 0;
                uint.TryParse(this.DeviceTypeIDs.Substring(0, 8), System.Globalization.NumberStyles.HexNumber, null, out val);
                return val;
            }
        }

        /// <summary>
        /// Bicom ID by VidOS Bicom. 
        /// </summary>
        public uint BicomID
        {
            get
            {
                // Same checks as ProductID, applied to the last eight digits; the example string
                // gives BicomID 255.
                if (string.IsNullOrWhiteSpace(this.DeviceTypeIDs) || (this.DeviceTypeIDs.Length != 24))
                    return 0;

                uint val = 0;
                uint.TryParse(this.DeviceTypeIDs.Substring(16, 8), System.Globalization.NumberStyles.HexNumber, null, out val);
                return val;
            }
        }

        public UInt32 StorageAvailableGB;

        public UInt32 StorageTotalGB;

        public UInt32 StorageUsableGB;

        public UInt32 LicensesTotal;

        public UInt32 LicensesUsed;

        public string MasterServer;

        public string DeviceCapabilities;

        public UInt32 Flags;

        /// <summary>
        /// Becomes true only when totalLicenses or usedLicenses converts, so a reply with license
        /// counts of 0 can be told apart from one with no license elements.
        /// </summary>
        public bool IsSetLicenses;

        public enum ScanTypes
        {
            Unknown,
            RCPP,
            ONVIF,
            WS_DISCOVERY,
            DivarAN3k5k
        }
        /// <summary>
        /// ParseXmlDeviceDetails never changes this, so parsed instances report RCPP.
        /// </summary>
        public ScanTypes ScanType = ScanTypes.RCPP;

        public string OnvifProfiles;

        /// <summary>
        /// Struct consisting of the values to be parsed from the XmlString
        /// </summary>
        static string[] NodeName = new string[] {   "deviceGUID",
                                                    "unitIPAddress",
                                                    "unitIPv6Address",
                                                    "sntp",
                                                    "availableGB",
                                                    "totalGB",
                                                    "usableGB",
                                                    "totalLicenses",
                                                    "usedLicenses",
                                                    "deviceType",
                                                    "deviceTypeGUI",
                                                    "submodelType",
                                                    "friendlyName",
                                                    "unitName",
                                                    "serialNumber",
                                                    "ClusterMember",
                                                    "unitSubnetMask",
                                                    "unitGatewayIp",
                                                    "ClusterMemberMAC",
                                                    "physAddress",
                                                    "ClusterID",
                                                    "cameraFrontendID",
                                                    "managedRecordingInstance",
                                                    "masterServer",
                                                    "RCPPort",
                                                    "HTTPPort",  // Deprecated
                                                    "HTTPSPort", // Deprecated
                                                    "Flags",
                                                    "dhcp",
                                                    "deviceCapabilities",
                                                    "deviceTypeIDs",
        };

        public XmlDeviceDetails()
        {
        }

        ///<summary>
        /// Create xmlDeviceDetails by full xml answer of device_detail request
        ///</summary>
        public XmlDeviceDetails(string rawXmlString)
        {
            this.RawXmlString = rawXmlString;
        }

        /// <summary>
        /// A null item leaves every field at its default. Port conversion errors are swallowed, so
        /// the ports then keep 80 and 443.
        /// </summary>
        public XmlDeviceDetails(AutodetectItem autodetectItem)
        {
            if (autodetectItem == null)
                return;

            RawXmlString = autodetectItem.XML;
            
            PhysAddress = autodetectItem.MAC;
            IpAddressV4 = autodetectItem.IP;
            IpAddressV6 = autodetectItem.IPv6;
            UnitName = autodetectItem.UnitName;
            DeviceTypeGUI = autodetectItem.Name;

            HWVersion = autodetectItem.HWVersion;
            SWVersion = autodetectItem.SWVersion;

            try
            {
                HTTPPort = Convert.ToUInt16(autodetectItem.HttpPort);
            }
            catch
            { }

            try
            {
                HTTPSPort = Convert.ToUInt16(autodetectItem.HttpsPort);
            }
            catch
            { }
        }

        /// <summary>
        /// Provides means to parse an xml-String containing essential
        /// information of the device.
        /// </summary>
        /// <param name="xmlText"></param>
        /// <returns></returns>
        public static XmlDeviceDetails ParseXmlDeviceDetails(string xmlText)
        {
            // Null or empty text returns null without logging.
            if (xmlText == null || xmlText.Length == 0)
                return null;

            string xmlTextCopy = xmlText;

            bool xmlRepareRequired = false;
            XmlNode rootNode = null;
            XmlDocument xmlDocument = new XmlDocument();

            // Only texts of at least 1472 characters are checked for truncation here. Trailing
            // whitespace is skipped, so "...</root>\r\n" counts as complete because its last
            // visible character is '>'. Text that ends in the middle of an element is rebuilt
            // before the first load.
            if (xmlTextCopy.Length >= 1472)
            {
                if (!xmlTextCopy.EndsWith("</root>"))
                {
                    int numWhiteSpaces = xmlTextCopy.Reverse().TakeWhile(c => Char.IsWhiteSpace(c)).Count();

                    int index_last_char = xmlTextCopy.Length - (numWhiteSpaces + 1);
                    if (xmlTextCopy[index_last_char] != '>')
                    {
                        // If nothing can be recovered this gives "". LoadXml then throws, and the
                        // catch block returns null after a second, equally empty recovery.
                        xmlTextCopy = TryParseBrokenXML(xmlTextCopy);
                        xmlRepareRequired = true;
                    }
                }
            }

            try
            {
                bool xmlRepairOld = xmlRepareRequired;
                xmlDocument.LoadXml(xmlTextCopy);
                xmlRepareRequired = xmlRepairOld;
            }
            catch (Exception exc)
            {
                // The flag is cleared here and set again at the end of this block only after the
                // rebuilt text loads. The closing "XML restored" log therefore reflects a
                // successful rebuild.
                xmlRepareRequired = false;
                // The diagnostic lines are written only when the DiscoveryRCPP category is active.
                if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryRCPP))
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: {exc.Message}");
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: Try parse broken XML.");
                }

                // Recovery runs on the text already prepared above, which may itself be rebuilt
                // output.
                xmlTextCopy = TryParseBrokenXML(xmlTextCopy);

                // Empty means none of the NodeName elements was found in the text.
                if (xmlTextCopy.Length == 0)
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: Parsing broken XML failed");
                    return null;
                }

                xmlDocument = new XmlDocument();
                try
                {
                    xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(xmlTextCopy);
                }
                catch (Exception exc_try_parse)
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: Parsing broken XML failed: {exc_try_parse.Message}");
                    return null;
                }

                if (xmlDocument == null)
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: Restoring broken XML failed.");

                xmlRepareRequired = true;
            }

            if (xmlDocument == null)
                return null;

            // Only a top-level element named root is accepted, and only its first child is read,
            // for example the device element of a rebuilt document. Later siblings are ignored.
            for (int i = 0; i < xmlDocument.ChildNodes.Count; ++i)
            {
                if (xmlDocument.ChildNodes[i].Name == "root")
                {
                    if (!xmlDocument.ChildNodes[i].HasChildNodes)
                        break;

                    rootNode = xmlDocument.ChildNodes[i].ChildNodes[0];
                    break;
                }
            }

            // A missing root element, or one with no children, ends the parse with null.
            if (rootNode == null)
            {
                CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: XML root node not found.");
                return null;
            }

            XmlDeviceDetails xmlDeviceDetails = new XmlDeviceDetails();
            // Holds the text that was actually loaded, so after recovery it is the rebuilt
            // document rather than the reply.
            xmlDeviceDetails.RawXmlString = xmlTextCopy;
            xmlDeviceDetails.ClusterGroupSettings = new ClusterGroupSettings();
            // Counts the ClusterMemberMAC elements seen so far and is the index passed to
            // SetMacAddress: 0 for the first, 1 for the second.
            int ClusterMemberMACIndex = 0;

            string value = "";
            if (rootNode.HasChildNodes)
            {
                // Children are handled in document order, so a repeated element overwrites the
                // earlier value. ClusterMember and ClusterMemberMAC are the exceptions and
                // accumulate. Names not listed in the switch are ignored.
                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        // Soft strings

                        case "deviceGUID":
                            {
                                xmlDeviceDetails.DeviceGUID = node.InnerText;
                            }
                            break;

                        case "unitIPAddress": // m_ipV4
                            {
                                xmlDeviceDetails.IpAddressV4 = node.InnerText;
                            }
                            break;

                        case "unitIPv6Address": // m_ipV6
                            {
                                // The unspecified address "::" is treated as absent and leaves
                                // IpAddressV6 null.
                                if (node.InnerText != "::")
                                    xmlDeviceDetails.IpAddressV6 = node.InnerText;
                            }
                            break;

                        // Required, Soft strings

                        case "serialNumber": // m_sWVersion, m_hWVersion
                            {
                                string serialNumber = node.InnerText;
                                // Text longer than 9 characters is split: characters 0-7 become
                                // HWVersion and everything from index 9 becomes SWVersion, both
                                // upper-cased, and character 8 is dropped. For example,
                                // "abcdefgh-1234" gives "ABCDEFGH" and "1234". Shorter text gives
                                // "00000000" for both.
                                if (serialNumber.Length > 9)
                                {
                                    xmlDeviceDetails.HWVersion = serialNumber.Substring(0, 8).ToUpper();
                                    xmlDeviceDetails.SWVersion = serialNumber.Substring(9).ToUpper();
                                }
                                else
                                {
                                    xmlDeviceDetails.HWVersion = "00000000";
                                    xmlDeviceDetails.SWVersion = "00000000";
                                }
                            }
                            break;


                        // -- [1] -- Required for Storage -- DIVAR 5000

                        case "sntp": // m_sntpSupport
                            {
                                value = node.InnerText;
                                try
                                {
                                    xmlDeviceDetails.SntpTimeServer = Convert.ToBoolean(value);
                                }
                                catch (Exception)
                                {
                                    // Errors in this group go to Util.Logger rather than CmLog and
                                    // are not gated by the active categories.
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: sntp");
                                }
                            }
                            break;

                        case "availableGB": // m_storageAvailableGB
                            {
                                value = node.InnerText;
                                try
                                {
                                    // Convert.ToUInt32 throws on empty, non-numeric, negative or
                                    // too-large text. The error is logged and the field keeps its
                                    // previous value, and the same holds for the other logged
                                    // numeric cases.
                                    xmlDeviceDetails.StorageAvailableGB = Convert.ToUInt32(value);
                                }
                                catch (Exception)
                                {
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: availableGB");
                                }
                            }
                            break;

                        case "totalGB": // m_storageTotalGB
                            {
                                value = node.InnerText;
                                try
                                {
                                    xmlDeviceDetails.StorageTotalGB = Convert.ToUInt32(value);
                                }
                                catch (Exception)
                                {
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: totalGB");
                                }
                            }
                            break;

                        case "usableGB": // m_storageUsableGB
                            {
                                value = node.InnerText;
                                try
                                {
                                    xmlDeviceDetails.StorageUsableGB = Convert.ToUInt32(value);
                                }
                                catch (Exception)
                                {
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: usableGB");
                                }
                            }
                            break;

                        case "totalLicenses":// m_licencesTotal
                            {
                                value = node.InnerText;

                                try
                                {
                                    xmlDeviceDetails.LicensesTotal = Convert.ToUInt32(value);
                                    // Set only after the conversion succeeds, so bad text leaves
                                    // the flag unchanged.
                                    xmlDeviceDetails.IsSetLicenses = true;
                                }
                                catch (Exception)
                                {
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: totalLicenses");
                                }
                            }
                            break;

                        case "usedLicenses": // m_licensesUsed
                            {
                                value = node.InnerText;
                                try
                                {
                                    xmlDeviceDetails.LicensesUsed = Convert.ToUInt32(value);
                                    xmlDeviceDetails.IsSetLicenses = true;
                                }
                                catch (Exception)
                                {
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: usedLicenses");
                                }
                            }
                            break;

                        case "deviceType": // m_deviceType
                            {
                                xmlDeviceDetails.DeviceType = node.InnerText;
                            }
                            break;

                        case "deviceTypeGUI": // m_deviceTypeGUI
                            {
                                xmlDeviceDetails.DeviceTypeGUI = node.InnerText;
                            }
                            break;

                        case "submodelType": // m_variant_id
                            {
                                value = node.InnerText;
                                try
                                {
                                    // A later deviceTypeIDs element with 24 characters replaces
                                    // this value.
                                    xmlDeviceDetails.VariantID = Convert.ToUInt32(value);
                                }
                                catch (Exception)
                                {
                                    Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: submodelType");
                                }
                            }
                            break;

                        case "unitName": // m_UnitName
                            {
                                xmlDeviceDetails.UnitName = node.InnerText;
                            }
                            break;


                        // -- [2] -- Required for Recorder One, VSG RM -- DIVAR 5000

                        case "ClusterMember": // m_ClusterGroupSettings
                            {
                                // The element text is handed to AddItem unchanged, once for each
                                // ClusterMember element.
                                xmlDeviceDetails.ClusterGroupSettings.AddItem(node.InnerText);
                            }
                            break;

                        case "unitSubnetMask":
                            xmlDeviceDetails.UnitSubnetMask = node.InnerText; break;

                        case "unitGatewayIp":
                            xmlDeviceDetails.UnitGatewayIp = node.InnerText; break;

                        case "ClusterMemberMAC": // m_ClusterGroupSettings
                            {
                                // MAC text is upper-cased before it is stored, like physAddress
                                // below.
                                xmlDeviceDetails.ClusterGroupSettings.SetMacAddress(ClusterMemberMACIndex, node.InnerText.ToUpper());
                                ClusterMemberMACIndex++;
                            }
                            break;


                        // -- [3] -- Required, for Table -- 

                        case "physAddress": // m_MAC
                            {
                                xmlDeviceDetails.PhysAddress = node.InnerText.ToUpper();
                            }
                            break;

                        // Unlike the storage fields, conversion errors here and in the cases below
                        // are dropped without any log entry.
                        case "ClusterID":
                            {
                                try
                                {
                                    xmlDeviceDetails.ClusterID = Convert.ToUInt32(node.InnerText);
                                }
                                catch
                                { }
                            }
                            break;

                        // Optinal, Soft strings: 

                        case "cameraFrontendID":
                            try
                            {
                                UInt16 tmpValue = Convert.ToUInt16(node.InnerText);
                                // 65535 is skipped, so the field keeps its earlier value, which is
                                // 0 unless an earlier element set it.
                                if (tmpValue != 65535)
                                    xmlDeviceDetails.CameraFrontendID = tmpValue;
                            }
                            catch
                            { }
                            break;

                        case "managedRecordingInstance":
                            {
                                try
                                {
                                    xmlDeviceDetails.ManagedRecordingInstance = Convert.ToInt32(node.InnerText);
                                }
                                catch
                                { }
                                break;
                            }

                        case "masterServer":
                            xmlDeviceDetails.MasterServer = node.InnerText; break;

                        case "RCPPort":
                            {
                                try
                                {
                                    // A value above 65535, such as 70000, throws OverflowException
                                    // and leaves the previous port, 1756 by default.
                                    xmlDeviceDetails.RCPPort = Convert.ToUInt16(node.InnerText);
                                }
                                catch
                                { }
                                break;
                            }

                        // deprecated
                        case "HTTPPort":
                            {
                                try
                                {
                                    xmlDeviceDetails.HTTPPort = Convert.ToUInt16(node.InnerText);
                                    // A port of 0 marks that protocol as disabled. A failed
                                    // conversion leaves both the port and the flag unchanged.
                                    xmlDeviceDetails.HTTPPortEnabled = xmlDeviceDetails.HTTPPort > 0;
                                }
                                catch
                                { }
                                break;
                            }
                        // deprecated
                        case "HTTPSPort":
                            {
                                try
                                {
                                    xmlDeviceDetails.HTTPSPort = Convert.ToUInt16(node.InnerText);
                                    xmlDeviceDetails.HTTPSPortEnabled = xmlDeviceDetails.HTTPSPort > 0;
                                }
                                catch
                                { }
                                break;
                            }

                        case "Flags":
                            {
                                try
                                {
                                    xmlDeviceDetails.Flags = Convert.ToUInt32(node.InnerText);
                                    // Bit 0 set means not configured: Flags 3 gives false and
                                    // Flags 2 gives true.
                                    xmlDeviceDetails.FlagConfigured = !((xmlDeviceDetails.Flags & 1u) == 1u);
                                }
                                catch
                                { }
                                break;
                            }

                        case "dhcp":
                            {
                                try
                                {
                                    xmlDeviceDetails.DHCP = Convert.ToInt32(node.InnerText);
                                }
                                catch { }
                            }
                            break;

                        case "deviceCapabilities":
                            {
                                try
                                {
                                    // Kept as raw text and not parsed further.
                                    xmlDeviceDetails.DeviceCapabilities = node.InnerText;
                                }
                                catch { }
                            }
                            break;

                        case "deviceTypeIDs":
                            {
                                try
                                {
                                    xmlDeviceDetails.DeviceTypeIDs = node.InnerText;
                                    // TryParse writes 0 into VariantID when the middle eight
                                    // characters are not hex, so it can clear a value set by
                                    // submodelType. Other lengths leave VariantID alone.
                                    if (xmlDeviceDetails.DeviceTypeIDs.Length == 24)
                                        uint.TryParse(xmlDeviceDetails.DeviceTypeIDs.Substring(8, 8), System.Globalization.NumberStyles.HexNumber, null, out xmlDeviceDetails.VariantID);
                                }
                                catch { }
                            }
                            break;

                    }
                }
            }

            // Written only when rebuilt text was loaded and parsed and the category is active.
            if (xmlRepareRequired && CmLog.Active.HasFlag(LoggingCategory.DiscoveryRCPP)) // Restore broken XML
                CmLog.Log(LoggingCategory.DiscoveryRCPP, $"{nameof(XmlDeviceDetails)}.{nameof(ParseXmlDeviceDetails)}: XML restored. IP-Address: {xmlDeviceDetails.IpAddressV4}, MAC: {xmlDeviceDetails.PhysAddress}");

            return xmlDeviceDetails;
        }

        /// <summary>
        /// Calls XmlStringValueController.GetNodeFromText for each name in NodeName and appends
        /// every non-empty result unchanged, in NodeName order, so only those names survive
        /// recovery. Finding nothing gives "", which callers treat as failure. Otherwise the pieces
        /// are placed inside &lt;root&gt;&lt;device&gt;, which matches the root/first-child lookup
        /// in ParseXmlDeviceDetails.
        /// </summary>
        private static String TryParseBrokenXML(String xmlText)
        {
            String xmlTextRestored;
            String nodeValue;

            xmlTextRestored = "";
            nodeValue = "";
            for (int i = 0; i < NodeName.Length; ++i)
            {
                nodeValue = XmlStringValueController.GetNodeFromText(xmlText, NodeName[i]);
                if (nodeValue.Length > 0)
                    xmlTextRestored += nodeValue;
            }

            if (xmlTextRestored.Length == 0)
                return "";

            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><device>" + xmlTextRestored + "</device></root>";
        }

        /// <summary>
        /// Only drops the reference to the raw text; no other resource is held.
        /// </summary>
        public void Dispose()
        {
            this.RawXmlString = null;
        }
    }
}
