using System.Text;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// The attributes of a node as request XML text, as OnvifTools.GetAttributesString writes them.
    /// </summary>
    public static class XmlAttributeCollectionExtensions
    {
        /// <summary>
        /// name="value" pairs joined by spaces, values written as given; "" for none.
        /// </summary>
        public static string GetAttributesString(this XmlAttributeCollection attributes)
        {
            if (attributes == null || attributes.Count == 0)
                return "";

            StringBuilder attrStr = new StringBuilder();

            foreach (XmlAttribute attr in attributes)
            {
                if (attrStr.Length > 0)
                    attrStr.Append(" ");
                attrStr.Append(string.Format("{0}=\"{1}\"", attr.Name, attr.Value));
            }

            return attrStr.ToString();
        }
    }
}
