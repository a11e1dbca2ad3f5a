/*
 * Builds a device record from its XML element by reflection. Each property whose XPathAttribute
 * has Setter true is read at that path and converted by GetDAOValue. The tags child of the element
 * is then turned into Tag objects tied to the device id. Folder, Cameras and the numeric folder
 * field are not read here.
 */
#region
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using SCElements = Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

#endregion

namespace Britetec.SystemData.SQL.DAO
{
    internal class Device
    {
        public string xmlNodeName()
        {
            return SCElements.SCUtils.NodeNamesByTypes[SCNodeType.device];
        }

        [XPathAttribute("@id")]
        public string id { get; set; }
        [XPathAttribute("mac")]
        public string mac { get; set; }
        [XPathAttribute("name")]
        public string name { get; set; }
        [XPathAttribute("type")]
        public string type { get; set; }
        [XPathAttribute("ctn")]
        public string ctn { get; set; }
        [XPathAttribute("fwversion")]
        public string fwversion { get; set; }
        /// <summary>
        /// Held in this object in the encrypted Base64 form GetDAOValue produces, not as the plain
        /// text found in the XML.
        /// </summary>
        [XPathAttribute("url", ConvertType.EncryptedBase64)]
        public string url { get; set; }
        [XPathAttribute("typeids/hardware", ConvertType.Hex)]
        public long hardware { get; set; }
        [XPathAttribute("typeids/product", ConvertType.Hex)]
        public long product { get; set; }
        [XPathAttribute("typeids/variant", ConvertType.Hex)]
        public long variant { get; set; }
        [XPathAttribute("@order")]
        public int position { get; set; }
        /// <summary>
        /// Setter=false keeps the constructor from writing this computed property, while the
        /// attribute still ties it to the group path.
        /// </summary>
        [XPathAttribute("group", Setter=false)]
        public string folderFullName
        {
            get
            {
                // With no Folder linked the group is empty, even if folder holds a number.
                if (Folder == null)
                {
                    return string.Empty;
                }

                return Folder.FullName;
            }
        }

        public int folder { get; set; }
        internal Folder Folder { get; set; }

        internal List<Tag> Tags { get; set; } = new List<Tag>();
        internal List<Camera> Cameras { get; set; } = new List<Camera>();

        public Device()
        {
        }

        public Device(XmlElement element, Encryption key)
        {
            var attributes = GetType().GetProperties();
            foreach (var att in attributes)
            {
                XPathAttribute cusAtt = (XPathAttribute)Attribute.GetCustomAttribute(att, typeof(XPathAttribute));
                if (cusAtt != null && cusAtt.Setter)
                {
                    // A field that fails to read or convert is skipped and keeps its default, so
                    // one bad value does not reject the whole device.
                    try
                    {
                        var nv = element.GetNodeValue(cusAtt.XPath);
                        att.SetValue(this, cusAtt.GetDAOValue(nv, att.PropertyType, key));
                    }
                    catch (Exception) { }
                }
            }
            // Must follow the loop, because GetTags copies this.id into each tag.
            Tags = GetTags(element);
        }

        private List<Tag> GetTags(XmlElement element)
        {
            XmlNode tags_node = element.SelectSingleNode(SCElements.SCUtils.NodeNamesByTypes[SCNodeType.tags]);
            List<Tag> tags_list = new List<Tag>();
            if (tags_node == null)
            {
                return tags_list;
            }
            foreach (XmlNode tg in tags_node.ChildNodes)
            {
                // Only element children become tags; text and comments are skipped. Each tag takes
                // its name from the element's local name and its value from its text, e.g. an
                // element site with text North gives name site and value North.
                if (tg.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                tags_list.Add(new Tag(tg.LocalName, tg.InnerText, this.id));
            }

            return tags_list;
        }

        public static Device FromXML(XmlElement element, Encryption key)
        {
            return new Device(element, key);
        }
    }
}
