using System.Xml;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// The control a page node stands for: its "control" attribute for an &lt;element&gt;,
        /// otherwise its tag name (shorthand such as &lt;textbox/&gt;).
        /// </summary>
        public static string GetControlName(this XmlNode node)
        {
            if (node.Name == "element")
            {
                return node.Attributes?["control"]?.Value ?? "";
            }
            return node.Name;
        }
    }
}
