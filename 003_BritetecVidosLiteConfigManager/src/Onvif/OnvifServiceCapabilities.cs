/*
 * Reads the capability flags and limits that ONVIF devices report through Device/GetServices and
 * answers queries about them, for one device or for a group. A ServiceCapabilitiesBase flattens
 * one service's capabilities XML into dotted keys, and the per-device dictionary is keyed by
 * service. The static helpers ask each device in turn for the same key and merge the answers into
 * one string, a minimum or a common set. Also here are the stream protocol choices offered for
 * Media and Media2, and a parser for space-separated auxiliary commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// загружаем Capabilities из Device.GetServices
    /// </summary>
    public class OnvifServiceCapabilities : Dictionary<ServiceEn, ServiceCapabilitiesBase>, IReflectionAware
    {
        /// <summary>
        /// Source of the GetServices response; while it is null, Root returns null for every
        /// service.
        /// </summary>
        private OnvifDevice m_device = null;

        public OnvifServiceCapabilities(OnvifDevice device)
        {
            m_device = device;
        }

        /// <summary>
        /// Fetches the GetServices response from the device and walks its service entries. Returns
        /// the first child of the Capabilities element for the entry whose namespace maps to the
        /// requested service, or null when the device, the response or a match is missing.
        /// </summary>
        public XmlNode Root(ServiceEn service)
        {
            if (m_device == null)
                return null;

            XmlNode response = m_device.GetServiceOperationNode("Device/GetServices", false, true);
            if (response == null)
                return null;

            foreach (XmlNode serviceNode in response.ChildNodes)
            {
                // Entries are read by position (namespace, address, then capabilities), so entries
                // with fewer than three children are skipped.
                if (serviceNode.ChildNodes.Count >= 3)
                {
                    string ns     = serviceNode.ChildNodes[0].InnerText;
                    string xaddr  = serviceNode.ChildNodes[1].InnerText;
                    // When the third child is not a Capabilities element, a matching service still
                    // yields null.
                    XmlNode capabilities = (serviceNode.ChildNodes[2].LocalName == "Capabilities") ? serviceNode.ChildNodes[2].FirstChild : null;
                    string[] xaddrs = xaddr.Split("/".ToCharArray(), 4);
                    xaddr = "/" + xaddrs[3];

                    ServiceEn en = OnvifServiceCollection.GetServiceByNamespace(ns);
                    if (en == service)
                        return capabilities;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a dotted key such as Media.SnapshotUri. The part before the first dot picks the
        /// service by its enum name, and the rest is the flattened key in that service's
        /// Capabilities. A bare service name returns "true" if the service is present, and anything
        /// not found returns an empty string.
        /// </summary>
        public string Get(string value)
        {
            // Splitting into at most two parts keeps later dots in the key, so
            // Media.Profile.MaximumNumberOfProfiles looks up Profile.MaximumNumberOfProfiles.
            string[] values = value.Split(new char[] { '.' }, 2);

            ServiceCapabilitiesBase cb;
            if (this.TryGetValue(OnvifServiceCollection.GetServiceByXpathServiceName(values[0]), out cb))
            {
                if (values.Length < 2)
                    return "true";

                string sValue;
                if (cb.Capabilities.TryGetValue(values[1], out sValue))
                    return sValue;
            }

            return "";
        }

        /// <summary>
        /// Asks each device for the same key and collects the answers in a StringValueContainer.
        /// When the container does not report multiple values, its value is returned as is;
        /// otherwise the answers are read as unsigned numbers and the smallest wins, so answers 4
        /// and 2 give "2". A device without an ONVIF class, or a non-numeric answer among differing
        /// ones, gives an empty string.
        /// </summary>
        static public string Get(string value, IEnumerable<IDevice> devices)
        {
            StringValueContainer cb3 = new StringValueContainer();

            foreach (IDevice device in devices)
            {
                if (device.OnvifDeviceClass == null)
                    return "";

                cb3.Value = device.OnvifDeviceClass.ServiceCapabilities.Get(value);
            }

            if (cb3.MultipleValue)
            {
                uint minCap = UInt32.MaxValue;
                foreach (string sCap in cb3.Values)
                {
                    uint cap;
                    if (!UInt32.TryParse(sCap, out cap))
                        return "";

                    if (cap < minCap)
                        minCap = cap;
                }
                return minCap.ToString();
            }
            else
                return cb3.Value;
        }

        /// <summary>
        /// True only when the merged answer is the text "true". A key that only marks a node's
        /// presence holds "1" and so reads as false, and differing answers merge to a number or an
        /// empty string.
        /// </summary>
        static public bool Enabled(string value, IEnumerable<IDevice> devices)
        {
            string cap = Get(value, devices);
            return cap == "true";
        }

        /// <summary>
        /// Like the static Get, but it always parses and takes the smallest value, even when all
        /// devices agree. It returns 0 for a device without an ONVIF class or for any non-numeric
        /// answer, such as the empty string given for a missing key.
        /// </summary>
        static public uint Minimum(string value, IEnumerable<IDevice> devices)
        {
            StringValueContainer cb3 = new StringValueContainer();

            foreach (IDevice device in devices)
            {
                if (device.OnvifDeviceClass == null)
                    return 0;

                cb3.Value = device.OnvifDeviceClass.ServiceCapabilities.Get(value);
            }

            // If Values yields nothing, the loop does not run and UInt32.MaxValue is returned.
            uint minCap = UInt32.MaxValue;
            foreach (string sCap in cb3.Values)
            {
                uint cap;
                if (!UInt32.TryParse(sCap, out cap))
                    return 0;

                if (cap < minCap)
                    minCap = cap;
            }

            return minCap;
        }

        /// <summary>
        /// используется при формировании списка значений,
        /// общих для нескольких камер;
        /// значение должно присутствовать у всех
        /// </summary>
        static public IEnumerable<string> CommonSet(string value, IEnumerable<IDevice> devices)
        {
            StringValueContainer cb3 = new StringValueContainer();

            foreach (IDevice device in devices)
            {
                if (device.OnvifDeviceClass == null)
                    return new List<string>();

                cb3.Value = device.OnvifDeviceClass.ServiceCapabilities.Get(value);
            }

            // When the devices answer differently, each answer is split on spaces and every token
            // occurrence is counted.
            if (cb3.MultipleValue)
            {
                Dictionary<string, int> dicCommon = new Dictionary<string, int>();

                foreach (string commonValue in cb3.Values)
                {
                    foreach (string s in commonValue.Split(' '))
                    {
                        if (dicCommon.ContainsKey(s))
                            dicCommon[s]++;
                        else
                            dicCommon[s] = 1;
                    }
                }

                // A token is kept only if its count equals the number of devices, so answers "H264
                // JPEG" and "H264" from two devices leave only H264. A token repeated within one
                // answer counts twice.
                return (from x in dicCommon where x.Value == devices.Count() select x.Key);
            }
            else
                return cb3.Value.Split(' ');
        }

        /// <summary>
        /// Turns a space-separated list of auxiliary command names into a map from each name before
        /// '|' to the list of values after it, in input order. Each token first passes through
        /// OnvifTools.GetNodeNameExcludedNamespace, and tokens that come back empty or do not split
        /// into exactly two parts are skipped. If the tokens come back as Wiper|On and Wiper|Off,
        /// the result maps Wiper to On and Off.
        /// </summary>
        static public Dictionary<string, List<string>> ParseAuxiliaryCommands(string auxCmd)
        {
            Dictionary<string, List<string>> dicCmd = new Dictionary<string, List<string>>();
            if (String.IsNullOrEmpty(auxCmd)) return dicCmd;

            string[] tCmd = auxCmd.Split(" ".ToCharArray());
            if (tCmd.Length == 0) return dicCmd;

            foreach (string cmd in tCmd)
            {
                string nameCmd = OnvifTools.GetNodeNameExcludedNamespace(cmd);
                if (nameCmd.Length == 0) continue;

                string[] tKeyValue = nameCmd.Split("|".ToCharArray());
                if (tKeyValue.Length != 2) continue;  // NOTE: полагаю в этом случае nameCmd просто индитификатор без параметров

                List<string> arValue = null;
                // The first value for a name creates its list; later values for that name append
                // to it, repeats included.
                if (!dicCmd.TryGetValue(tKeyValue[0], out arValue))
                {
                    arValue = new List<string>();
                    dicCmd.Add(tKeyValue[0], arValue);
                }

                arValue.Add(tKeyValue[1]);
            }

            return dicCmd;
        }
    }

    /// <summary>
    /// Holds one service's capabilities as a flat map from dotted keys to attribute text, built
    /// from the capabilities XML node; the parameterless constructor leaves it empty.
    /// </summary>
    public class ServiceCapabilitiesBase : IReflectionAware
    {
        public Dictionary<string, string> Capabilities = new Dictionary<string, string>();

        public ServiceCapabilitiesBase() { }
        public ServiceCapabilitiesBase(XmlNode node)
        {
            InitAttr(node, "");
           
        }

        /// <summary>
        /// Copies every attribute of the node under the current prefix, then recurses into each
        /// child element with its shortened local name added to the prefix. Take a node with
        /// SnapshotUri="true" and a child ProfileCapabilities with MaximumNumberOfProfiles="4". The
        /// keys become SnapshotUri, Profile.MaximumNumberOfProfiles and Profile, the last holding
        /// "1".
        /// </summary>
        private void InitAttr(XmlNode node, string path)
        {
            foreach (XmlAttribute attr in node.Attributes)
                Capabilities[path + attr.Name] = attr.Value;

            if (node.HasChildNodes)
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        string name = child.LocalName;
                        // Cuts the twelve-character Capabilities suffix so keys read Profile
                        // rather than ProfileCapabilities.
                        if (name.EndsWith("Capabilities")) name = name.Substring(0, name.Length - 12);
                        InitAttr(child, path + name + ".");
                        Capabilities[path + name] = "1"; // флаг наличия узла
                    }
                }
        }

    }


    /// <summary>
    /// Lists the stream transport choices shown for the Media and Media2 services. Each item pairs
    /// a translated display name with the protocol and stream values, so two items can share a
    /// protocol and differ only in stream type.
    /// </summary>
    public class StreamUriParams
    {
        public static CMedia Media = new CMedia();
        public class CMedia
        {
            // должны быть одинаковые значения как в StreamSetup
            public MediaItem RTP_RTSP_HTTP_TCP_Unicast = new MediaItem(tr("RTP/RTSP/HTTP/TCP Unicast"), "HTTP", "RTP-Unicast");
            public MediaItem RTP_RTSP_TCP_Unicast = new MediaItem(tr("RTP/RTSP/TCP Unicast"), "RTSP", "RTP-Unicast");
            public MediaItem RTP_UDP_Unicast = new MediaItem(tr("RTP/UDP Unicast"), "UDP", "RTP-Unicast");
            public MediaItem RTP_RTSP_HTTP_TCP_Multicast = new MediaItem(tr("RTP/RTSP/HTTP/TCP Multicast"), "HTTP", "RTP-Multicast");
            public MediaItem RTP_RTSP_TCP_Multicast = new MediaItem(tr("RTP/RTSP/TCP Multicast"), "RTSP", "RTP-Multicast");
            public MediaItem RTP_UDP_Multicast = new MediaItem(tr("RTP/UDP Multicast"), "UDP", "RTP-Multicast");

            /// <summary>
            /// Rebuilds an item, with an empty display name, from text made by ProtocolAndStream.
            /// "RTSP&amp;RTP-Multicast" gives protocol RTSP and stream RTP-Multicast, text without
            /// '&amp;' gives an empty stream, and null or empty text gives null.
            /// </summary>
            public static MediaItem ParseProtocolAndStream(string protocolAndStream)
            {
                if (String.IsNullOrEmpty(protocolAndStream))
                    return null;

                string[] protoStr = protocolAndStream.Split("&".ToCharArray());
                return new MediaItem("", protoStr[0], protoStr.Length > 1 ? protoStr[1] : "");
            }
        }

        public static CMedia2 Media2 = new CMedia2();
        public class CMedia2
        {
            // должны быть одинаковые значения как в StreamSetup
            public MediaItem RtspUnicast = new MediaItem(tr("RTSP Unicast"), "RtspUnicast", "");
            public MediaItem RtspMulticast = new MediaItem(tr("RTSP Multicast"), "RtspMulticast", "");
            public MediaItem RTSP = new MediaItem(tr("RTSP"), "RTSP", "");
            public MediaItem RtspOverHttp = new MediaItem(tr("RTSP Over HTTP"), "RtspOverHttp", "");
        }

        /// <summary>
        /// Translates display names in the OnvifDevice context when the static Media and Media2
        /// fields are initialized.
        /// </summary>
        private static string tr(string text) { return Britetec.Translator.Translate("OnvifDevice", text); }

        public class MediaItem
        {
            private string m_name = "";
            private string m_protocol = "";
            private string m_stream = "";

            public string Name { get { return m_name; } }
            public string Protocol { get { return m_protocol; } }
            public string Stream { get { return m_stream; } }
            /// <summary>
            /// Joined with '&amp;' so ParseProtocolAndStream can split it back; a Media2 item with
            /// no stream gives text such as "RTSP&amp;".
            /// </summary>
            public string ProtocolAndStream { get { return m_protocol + "&" + m_stream; } }

            public MediaItem(string name, string protocol, string stream = "")
            {
                m_name = name;
                m_protocol = protocol;
                m_stream = stream;
            }
        }
    }
}
