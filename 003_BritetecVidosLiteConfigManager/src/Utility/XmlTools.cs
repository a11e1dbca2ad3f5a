using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// A loaded XML document, or the reason it could not be loaded.
    /// </summary>
    public class XmlDocumentResult
    {
        public XmlDocument XmlDocument { get; set; }
        public string Error { get; set; }
    }

    public static class XmlTools
    {
        public static XmlDocumentResult GetXmlDocumentFromFile(string path, bool showError = false)
        {
            var result = new XmlDocumentResult();
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                result.XmlDocument = doc;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                if (showError)
                    System.Windows.Forms.MessageBox.Show(ex.Message, path, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return result;
        }

        /// <summary>
        /// Text of the first element with that local name, whatever its namespace; null when there
        /// is none or the text is not XML.
        /// </summary>
        public static string GetNodeValue(string xml, string localName)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlNode node in doc.GetElementsByTagName("*"))
                {
                    if (node.LocalName == localName)
                        return node.InnerText;
                }
            }
            catch (XmlException)
            {
            }
            return null;
        }

        /// <summary>
        /// The XML text checked and written again, indented when indent is set; on an error the
        /// text is returned unchanged and error holds the reason.
        /// </summary>
        public static string TryFormatXml(string xml, out string error, bool indent)
        {
            error = null;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var sb = new StringBuilder();
                var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = doc.FirstChild is not XmlDeclaration };
                using (XmlWriter writer = XmlWriter.Create(new StringWriter(sb), settings))
                {
                    doc.Save(writer);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return xml;
            }
        }

        /// <summary>
        /// Adds an element with the text value and the attributes under parent (under the root
        /// element when parent is a document).
        /// </summary>
        public static XmlElement AppendChildElement(XmlNode parent, string name, string value, List<StringPairObject> attributes)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlNode target = parent is XmlDocument ? doc.DocumentElement : parent;
            XmlElement element = doc.CreateElement(name);
            element.InnerText = value ?? "";
            if (attributes != null)
            {
                foreach (StringPairObject attribute in attributes)
                    element.SetAttribute(attribute.Name, attribute.Value);
            }
            target.AppendChild(element);
            return element;
        }
    }

    public static class XmlToolsExt
    {
        /// <summary>
        /// Sets the attribute of an element node, adding it when missing.
        /// </summary>
        public static void SetAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attribute);
            }
            attribute.Value = value;
        }
    }
}
