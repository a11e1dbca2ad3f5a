/*
 * Moves device data between three forms: live IDevice objects, raw device XML and DevElement
 * trees. ConvertVRMDevice and ConvertDeviceNode build DevElement nodes with id, status and icon
 * class attributes and with url, name, type, mac and camera children. ConvertDeviceNode matches
 * the raw XML against known devices by URL ID and MAC. GetNetworkScanXML writes the same shape as
 * text into a StringBuilder through AppendStartNode, AppendNode and AppendEndNode.
 * GetDeviceXMLStatusNs turns a device's state into the status string used by the converters and
 * the scan writer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    public class DeviceXML
    {
        /// <summary>
        /// Looking up a status without an entry would throw, but GetDeviceXMLStatusNs only produces
        /// these three.
        /// </summary>
        public static Dictionary<DeviceStatus, string> s_statusXML = new Dictionary<DeviceStatus, string>()
        {
            { DeviceStatus.Unreachable, "offline" },
            { DeviceStatus.Online, "online" },
            { DeviceStatus.Authenticated, "authenticated" }
        };

        /// <summary>
        /// Finds the first url child through a relative XPath and parses its text. Both outputs are
        /// empty when there is no such child.
        /// </summary>
        public static void GetURL(XmlNode deviceNode, out string UrlID, out string URLString)
        {
            XmlNode urlNode = deviceNode.SelectSingleNode(DevElement.GetName(DNode.URL));
            UrlID = URLString = string.Empty;
            if (urlNode != null)
            {
                Url url = new Url(urlNode.InnerText);
                URLString = url.URL;
                UrlID = url.ID;
            }
        }


        /// <summary>
        /// Same as GetURL, but takes the url node itself; a null node gives empty outputs.
        /// </summary>
        public static void GetURLFromUrlNode(XmlNode url, out string UrlID, out string URLString)
        {
            UrlID = URLString = string.Empty;
            if (url != null)
            {
                Url urlObject = new Url(url.InnerText);
                URLString = urlObject.URL;
                UrlID = urlObject.ID;
            }
        }


        /// <summary>
        /// Builds a vrm node of type StorageManager from a live device. It gets a fresh VRMData
        /// Tag, id and status attributes, and a url child whose Tag holds the device's Url object.
        /// Name, type and mac children follow.
        /// </summary>
        public static DevElement ConvertVRMDevice(IDevice vrm, XmlDocument targetDoc)
        {
            DevElement vrmDevice = new DevElement(SCTreeNodeType.StorageManager, DNode.VRM, targetDoc);
            vrmDevice.Tag = new VRMData();
            vrmDevice.UrlID = vrm.URL.ID;

            vrmDevice.SetAttrib(Attrib.Id, vrm.URL.ID);
            string status = GetDeviceXMLStatusNs(vrm);
            vrmDevice.SetAttrib(Attrib.Status, status);
            DevElement uriNode = new DevElement(DevElement.GetName(DNode.URL), targetDoc);
            // UseUnsafe hands the URL string to the callback, which sets it as the child's text.
            vrm.URL.UseUnsafe(url =>
            {
                uriNode.InnerText = url;
            });
            uriNode.Tag = vrm.URL;
            vrmDevice.AppendChild(uriNode);

            Dictionary<string, string> childNodesMapping = new Dictionary<string, string>();
            childNodesMapping.Add(DevElement.GetName(DNode.Name), vrm.Name);
            childNodesMapping.Add(DevElement.GetName(DNode.Type), vrm.TypeInfo.Name);
            childNodesMapping.Add(DevElement.GetName(DNode.MAC), vrm.MacAddress);
            foreach (KeyValuePair<string, string> nodeNamePair in childNodesMapping)
            {
                // These children use the name-only constructor, so their node type is All.
                DevElement subNode = new DevElement(nodeNamePair.Key, targetDoc);
                subNode.InnerText = nodeNamePair.Value;
                vrmDevice.AppendChild(subNode);
            }
            return vrmDevice;
        }


        /// <summary>
        /// Rebuilds a raw device element in targetDoc as a DevElement. Returns null for a
        /// non-element or for a device without a non-empty id attribute. On success the new node's
        /// id comes from the URL ID, not from that attribute.
        /// </summary>
        public static DevElement ConvertDeviceNode(XmlNode device, XmlDocument targetDoc)
        {
            if (!(device is XmlElement deviceNode))
                return null;

            bool isVRM = false;
            XmlNode typeNode = null;
            XmlNode urlNode = null;
            XmlNode nameNode = null;
            XmlNode macNode = null;
            List<XmlNode> cameraList = new List<XmlNode>();

            string url = "";
            string urlID = "";
            // Parsed once up front: urlID drives the device lookup, and url becomes the text of
            // the url child.
            GetURL(deviceNode, out urlID, out url);

            // If a child name repeats, the last one is kept. Camera children are the exception and
            // are all collected.
            foreach (XmlNode subNode in deviceNode.ChildNodes)
            {
                if (subNode.Name == DevElement.GetName(DNode.Type))
                    typeNode = subNode;
                else if (subNode.Name == DevElement.GetName(DNode.URL))
                    urlNode = subNode;
                else if (subNode.Name == DevElement.GetName(DNode.Name))
                    nameNode = subNode;
                else if (subNode.Name == DevElement.GetName(DNode.MAC))
                    macNode = subNode;
                else if (subNode.Name == DevElement.GetName(DNode.Camera))
                    cameraList.Add(subNode);
            }

            // The type text decides between a vrm node (StorageManager, with a VRMData Tag) and a
            // device node of type Device.
            if (typeNode != null && HelpFunctions.IsVRMFamily(typeNode.InnerText))
                isVRM = true;

            DNode rootNode = isVRM ? DNode.VRM : DNode.Device;
            DevElement devChildNode = new DevElement(isVRM ? SCTreeNodeType.StorageManager : SCTreeNodeType.Device, rootNode, targetDoc);
            if (isVRM)
                devChildNode.Tag = new VRMData();

            bool hasID = deviceNode.HasAttribute(Attr.Get(Attrib.Id)) && !string.IsNullOrEmpty(deviceNode.GetAttribute(Attr.Get(Attrib.Id)));
            bool hasURL = urlNode != null && !string.IsNullOrEmpty(urlNode.InnerText) && urlNode.InnerText != "0.0.0.0";
            bool hasMAC = macNode != null && !string.IsNullOrEmpty(macNode.InnerText) && macNode.InnerText.Length == 17;
            if (!hasID)
                return null;

            List<IDevice> foundDevices = new List<IDevice>();
            // An empty, detached url element is created so the Url Tag built below can still read
            // InnerText.
            if (urlNode == null)
                urlNode = targetDoc.CreateElement(DevElement.GetName(DNode.URL));

            if (hasURL)
                foundDevices = DeviceManager.GetDeviceListByUrlID(urlID).ToList();

            // Several devices can share one URL ID. They are narrowed to those with the same MAC,
            // ignoring case, or, without a usable MAC, to those that have no MAC. Narrowing can
            // leave no device, which gives offline status and no class attribute.
            if (foundDevices.Count > 1)
            {
                if (hasMAC)
                    foundDevices = foundDevices.Where(d => string.Equals(d.MacAddress, macNode.InnerText, System.StringComparison.OrdinalIgnoreCase)).ToList();
                else
                    foundDevices = foundDevices.Where(d => string.IsNullOrEmpty(d.MacAddress)).ToList();
            }

            devChildNode.SetAttribute(Attr.Get(Attrib.Id), urlID);
            // Only the first remaining match is used for status and icon class.
            devChildNode.SetAttribute(Attr.Get(Attrib.Status), foundDevices.Count > 0 ? GetDeviceXMLStatusNs(foundDevices[0]) : s_statusXML[DeviceStatus.Unreachable]);

            if (foundDevices.Count > 0)
                devChildNode.SetAttribute("class", IconList.GetIconClass(foundDevices[0]));
            devChildNode.UrlID = urlID;
            DevElement urlChildNode = new DevElement(DevElement.GetName(DNode.URL), targetDoc);
            urlChildNode.InnerText = url;
            // The child text is the parsed URL string, while the Tag parses the raw text again.
            urlChildNode.Tag = new Url(urlNode.InnerText);
            devChildNode.AppendChild(urlChildNode);

            // Copied in the order name, type, mac, skipping any that are missing.
            List<XmlNode> nameTypeMACList = new List<XmlNode>();
            nameTypeMACList.Add(nameNode);
            nameTypeMACList.Add(typeNode);
            nameTypeMACList.Add(macNode);
            foreach (XmlNode partialNode in nameTypeMACList)
            {
                if (partialNode != null)
                {
                    DevElement childNode = new DevElement(partialNode.Name, targetDoc);
                    string partialNodeString = partialNode.InnerText;
                    if (partialNode == typeNode) // Translate to device type
                        partialNodeString = DeviceTypes.GetTypeString(DeviceTypes.GetType(partialNodeString));
                    childNode.InnerText = partialNodeString;
                    devChildNode.AppendChild(childNode);
                }
            }

            // Camera children are written only when the count is not one. A device with exactly
            // one camera gets none, the same rule GetNetworkScanXML uses.
            bool useCameraList = (cameraList.Count != 1);
            if (useCameraList)
            {
                foreach (XmlNode cameraNode in cameraList)
                {
                    DevElement camera = new DevElement(DevElement.GetName(DNode.Camera), targetDoc);
                    // Each source camera must have an id attribute; without it the indexer returns
                    // null and the .Value access throws. The id becomes the Line attribute that
                    // TransformDevice later uses to look up the SCCamera.
                    camera.SetAttribute(Attr.Get(Attrib.Line), cameraNode.Attributes[Attr.Get(Attrib.Id)].Value);
                    camera.DeviceNodeType = SCTreeNodeType.VideoInput;
                    XmlNode cameraName = null;
                    // The first name child, if there is one, becomes the camera's text.
                    foreach (XmlNode cameraSubNode in cameraNode.ChildNodes)
                    {
                        if (cameraSubNode.Name == DevElement.GetName(DNode.Name))
                        {
                            cameraName = cameraSubNode;
                            break;
                        }
                    }
                    if (cameraName != null)
                        camera.InnerText = cameraName.InnerText;
                    devChildNode.AppendChild(camera);
                }
            }

            return devChildNode;
        }


        /// <summary>
        /// A null device gives offline and an Authenticated device gives authenticated. Any other
        /// device is online while ZombieTTL is below MaxTTL and offline otherwise. Example:
        /// ZombieTTL 2 with MaxTTL 3 is online; 3 with 3 is offline.
        /// </summary>
        public static string GetDeviceXMLStatusNs(IDevice device)
        {
            DeviceStatus status = DeviceStatus.Unreachable;
            if (device == null)
            {
                status = DeviceStatus.Unreachable;
            }
            else if (device.Status == DeviceStatus.Authenticated)
            {
                status = DeviceStatus.Authenticated;
            }
            else if (device.ZombieTTL < device.MaxTTL)
            {
                status = DeviceStatus.Online;
            }

            return s_statusXML[status];
        }


        /// <summary>
        /// The value is escaped before it is appended, so characters such as '&lt;' or '&amp;' in it
        /// stay text.
        /// </summary>
        public static void AppendNode(StringBuilder sb, DNode node, string value)
        {
            AppendStartNode(sb, node);
            sb.Append(System.Security.SecurityElement.Escape(value));
            AppendEndNode(sb, node);
        }


        /// <summary>
        /// Writes an opening tag such as &lt;device id="x" status="online"&gt;. Attribute values
        /// are written as given, without the escaping AppendNode applies to text.
        /// </summary>
        public static void AppendStartNode(StringBuilder sb, DNode node, Attributes attribs = null)
        {
            string nodeName = DevElement.GetName(node);
            sb.Append("<");
            sb.Append(nodeName);

            if (attribs != null)
            {
                foreach (Attr attrib in attribs)
                {
                    sb.Append(" ");
                    sb.Append(attrib.Name);
                    sb.Append("=\"");
                    sb.Append(attrib.Value);
                    sb.Append("\"");
                }
            }

            sb.Append(">");
        }


        /// <summary>
        /// Writes the closing tag for the same table name, e.g. &lt;/device&gt;.
        /// </summary>
        public static void AppendEndNode(StringBuilder sb, DNode node)
        {
            string nodeName = DevElement.GetName(node);
            sb.Append("</");
            sb.Append(nodeName);
            sb.Append(">");
        }


        /// <summary>
        /// Writes one device as XML text. The id falls back to the GUID when the URL ID is empty.
        /// The root is vrm for storage manager family devices, iscsi for an IscsiDevice and device
        /// otherwise.
        /// </summary>
        public static void GetNetworkScanXML(IDevice device, StringBuilder sb)
        {
            if (device == null)
                return;

            Attr attrId = new Attr(Attr.Get(Attrib.Id), string.IsNullOrEmpty(device.URL.ID) ? device.GUID : device.URL.ID);
            Attr attrStatus = new Attr(Attr.Get(Attrib.Status), GetDeviceXMLStatusNs(device));
            Attr attrIconClass = new Attr("class", Britetec.VidosLite.ConfigManager.Resources.Controls.IconList.GetIconClass(device));
            DNode rootNode = DNode.Device;
            if (device.IsStorageManagerFamily)
                rootNode = DNode.VRM;
            else if (device is IscsiDevice)
                rootNode = DNode.iSCSI;

            AppendStartNode(sb, rootNode, new Attributes() { attrId, attrStatus, attrIconClass });
            // The url child gets only the URL ID, not the full URL string that ConvertVRMDevice
            // writes.
            AppendNode(sb, DNode.URL, device.URL.ID);
            AppendNode(sb, DNode.Name, device.Name);
            AppendNode(sb, DNode.Type, device.TypeInfo.Name);
            AppendNode(sb, DNode.MAC, device.MacAddress);

            // Cameras are listed only when the count is not one. Each camera uses its key as the
            // line attribute and its escaped name as text.
            bool usingCameraList = device.Camera.Count() != 1;
            if (usingCameraList)
            {
                foreach (KeyValuePair<int, ISubDevice> subDevicePair in device.Camera)
                {
                    AppendStartNode(sb, DNode.Camera, new Attr(Attrib.Line, subDevicePair.Key.ToString()).ToAttributes());
                    sb.Append(System.Security.SecurityElement.Escape(subDevicePair.Value.Name));
                    AppendEndNode(sb, DNode.Camera);
                }
            }

            AppendEndNode(sb, rootNode);
        }

        /// <summary>
        /// Private so that the class, whose members are all static, cannot be instantiated.
        /// </summary>
        private DeviceXML()
        {
        }
    }
}
