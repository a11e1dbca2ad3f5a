/*
 * Parses an autodetect XML reply that can describe several devices at once into AutodetectItem
 * objects, and turns those items into devices. Parse appends one item per Result element and fills
 * its fields from the child elements. An item's Link setter keeps its URL object in step, and
 * GetByUrlID and GetCreateDevice match on that URL. GetCreateDevices maps each item either to an
 * existing device found by URL ID or to a newly built and registered RcppDevice, and skips items
 * it cannot resolve. The list copies share their item objects with the original list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

#pragma warning disable IDE0074
#nullable enable

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>
    /// RCPP unterstï¿½tzt auch die AutoDetection von mehreren Geï¿½ten in einem Paket (e.g. VJT-X20:4)
    /// 
    /// Das Parsen unterstï¿½tzt diese Daten mit und erzeugt neue device nach auto detection
	/// </summary>
	public class AutodetectXmlCollection
	{
		/// <summary>
		/// Parse only appends to this list, so parsing a second reply with the same instance keeps
		/// the items of the first.
		/// </summary>
		public List<AutodetectItem> AutodetectItems = new List<AutodetectItem>();

        /// <summary>
        /// parsen
        /// </summary>
		public void Parse(string xmlString)
        {
            if ((xmlString == null) || (xmlString.Length == 0))
            {
                return;
            }
            
            // Parsing works on the children of the node that SCUtil.GetFirstChild returns. If
            // there is no node, or the node has no children, the list is left unchanged.
            XmlNode? node = SCUtil.GetFirstChild(xmlString, true);
            if ((node == null) || (node.HasChildNodes == false))
            {
                return;
            }

            XmlNodeList list = node.ChildNodes;

            foreach (XmlNode childNode in list)
            {
                // This element name comparison is case-sensitive, while the field names below are
                // matched after ToLower. So <MAC> and <mac> both fill MAC, but only elements named
                // exactly Result become items.
                if (childNode.Name == "Result")
                {
                    AutodetectItem autodetectItem = new AutodetectItem();

                    // The item is added before its fields are filled, so every Result element
                    // yields an item even when none of its children are recognised; the raw
                    // element text is kept in XML.
                    AutodetectItems.Add(autodetectItem);
                    autodetectItem.XML = childNode.OuterXml;

                    XmlNodeList childNodeList = childNode.ChildNodes;

                    foreach (XmlNode subNode in childNodeList)
                    {
                        // Child elements with other names fall through the switch and are ignored.
                        switch (subNode.Name.ToLower())
                        {
                            case "mac":
                                autodetectItem.MAC = subNode.InnerText.ToUpper();
                                break;
                            case "ip":
                                autodetectItem.IP = subNode.InnerText;
                                break;
                            case "link":
                                autodetectItem.Link = subNode.InnerText;
                                break;
                            case "ipv6":
                                autodetectItem.IPv6 = subNode.InnerText;
                                break;
                            case "linkipv6":
                                autodetectItem.LinkIPv6 = subNode.InnerText;
                                break;
                            case "name":
                                autodetectItem.Name = subNode.InnerText;
                                break;
                            case "unitname":
                                autodetectItem.UnitName = subNode.InnerText;
                                break;
                            case "httpport":
                                autodetectItem.HttpPort = subNode.InnerText;
                                break;
                            case "httpsport":
                                autodetectItem.HttpsPort = subNode.InnerText;
                                break;
                            case "serialnumber":
                                // The value is expected as two parts separated by ':'. Text that
                                // does not split into exactly two parts leaves HWVersion and
                                // SWVersion at their initial values.
                                if (subNode.InnerText.Length > 0)
                                {
                                    string[]? snv = subNode.InnerText.Split(":".ToCharArray());

                                    if ((snv != null) && (snv.Length == 2))
                                    {
                                        autodetectItem.HWVersion = snv[0].ToUpper();
                                        autodetectItem.SWVersion = snv[1].ToUpper();
                                    }
                                }
                                break;
                            case "lines":
                                // A non-numeric or out-of-range value is swallowed, and Lines
                                // keeps its previous value, which is 0 for a new item.
                                try
                                {
                                    autodetectItem.Lines = Convert.ToInt32(subNode.InnerText);
                                }
                                catch
                                { }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Erstellt eine Kopie der Autodetection-Liste, falls man die Liste modifizieren will.
        /// </summary>
        public List<AutodetectItem> GetListCopy()
        {
            // Only the list is new and the items are the same objects. Removing entries from the
            // copy does not touch AutodetectItems, but changing an item's fields changes it in
            // both lists.
            List<AutodetectItem> copyItems = new List<AutodetectItem>();

            // copy the items
            foreach (AutodetectItem item in this.AutodetectItems)
            {
                copyItems.Add(item);
            }

            // return the copy
            return copyItems;
        }

        /// <summary>
        /// Wird Speichereffizient verwendet(!) die ï¿½bergebene Array-List liegt im Speicher
        /// </summary>
        public void GetListCopy(ref List<AutodetectItem> items)
        {
            // copy the items
            foreach (AutodetectItem item in this.AutodetectItems)
            {
                // Appends to whatever the caller's list already holds without clearing it, so two
                // calls with the same list add every item twice.
                items.Add(item);
            }
        }

        /// <summary>
        /// sucht nach URL-UD
        /// </summary>
        public AutodetectItem? GetByUrlID(string urlID)
        {
            // Linear search that returns the first item whose URL.ID equals urlID, or null when no
            // item matches.
            foreach (AutodetectItem item in this.AutodetectItems)
            {
                if (item.URL.ID == urlID)
                {
                    return item;
                }
            }
            return null;
        }

        #region Helper-Funktionen von Rcpp: GetCreateDevices

        /// <summary>
        /// Builds a new list on each call. Items for which GetCreateDevice returns null are
        /// dropped, so the result can be shorter than AutodetectItems.
        /// </summary>
        public IEnumerable<IDevice> GetCreateDevices()
        {
            List<IDevice> createdDeviceList = new List<IDevice>();

            // Erzeuge alle anderen Devices
            foreach (AutodetectItem item in this.AutodetectItems)
            {
                IDevice? device = GetCreateDevice(item);
                if (device != null)
                {
                    createdDeviceList.Add(device);
                }
            }

            return createdDeviceList;
        }

        public static IDevice? GetCreateDevice(AutodetectItem autodetectItem)
        {
            // An item without a link gives null, and so does a link that does not form a valid
            // host.
            if (autodetectItem.Link.Length == 0)
            {
                return null;
            }
            Url xurl = new Url(autodetectItem.Link);
            if (xurl.IsValidHost == false)
            {
                return null;
            }
            // An already known device is returned as it is; its SWVersion and MacAddress are not
            // updated from the item.
            IDevice? device = DeviceManager.GetDeviceByUrlID(xurl.ID);

            // falls nicht gefunden, neu aufbauen
            if (device == null)
            {
                uint devType = 0;

                try
                {
                    // HWVersion is read as hexadecimal, so "1A" gives 26. Any string Convert
                    // cannot parse in base 16 returns null here, and no device is created or
                    // registered.
                    devType = Convert.ToUInt32(autodetectItem.HWVersion, 16);
                }
                catch
                {
                    return null;
                }

                // The parsed number selects the device type through DeviceTypes, and UnitName, not
                // Name, is passed as the second argument.
                device = new RcppDevice(DeviceTypes.GetDeviceType(devType), autodetectItem.UnitName, xurl);

                device.SWVersion = autodetectItem.SWVersion;
                device.MacAddress = autodetectItem.MAC;

                // Device in Device - Manager speichern
                DeviceManager.Add(device);

                // Alle Werte laden
                device.LoadInitialValues(LoadInitialValuesMode.All);
            }
            return device;
        }

        #endregion
    }

    /// <summary>
    /// Holds the fields of one Result element, all strings apart from Lines; empty strings mark
    /// values the reply did not contain.
    /// </summary>
    public class AutodetectItem 
	{
		#region Query

		public string MAC = "";
		public string IP = "";
        public int Lines = 0;

        /// <summary>
        /// Every assignment to Link also sets URL.URL on the same Url object, so the URL.ID used
        /// for matching follows the latest link.
        /// </summary>
        public string Link
        { 
            get { return m_link; } 
            set
            {
                m_link = value;
                URL.URL = m_link;
            } 
        }

        #endregion

        #region Member

        private string m_link = "";

        public string IPv6 = "";
        public string LinkIPv6 = "";
        public string Name = "";
        public string UnitName = "";
        public string HttpPort = "";
        public string HttpsPort = "";
        public string HWVersion = "";
        public string SWVersion = "";
        public string XML = "";
        public Url URL = new Url();

        #endregion
    }
}
