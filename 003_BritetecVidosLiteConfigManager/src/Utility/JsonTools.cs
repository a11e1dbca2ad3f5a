/*
 * Converts a JSON string into an XmlDocument with the framework's JSON-to-XML reader, returning
 * the document together with an error text instead of throwing.
 */
using System;
using System.Xml;

using System.Xml.Linq;
using System.Windows.Forms;
using System.IO.Ports;

using System.Runtime.Serialization.Json;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class JsonTools
    {
        public class GetXmlDocumentResult
        {
            public XmlDocument XmlDocument = null;
            public string Error = "";
        }

        /// <summary>
        /// The returned XmlDocument is never null. Null or empty input sets Error and returns an
        /// empty document, "[]" returns an empty document with no error, and a parse failure stores
        /// the exception message in Error.
        /// </summary>
        public static GetXmlDocumentResult GetXmlDocumentFromString(string jsonVal)
        {
            GetXmlDocumentResult result = new GetXmlDocumentResult();

            result.XmlDocument = new XmlDocument();
            if (String.IsNullOrEmpty(jsonVal))
            {
                result.Error = "Value is NULL";
                return result;
            }
            if(jsonVal == "[]")
            {
                return result;
            }

            byte[] bytes = ConvertArray.FromUnicodeString(jsonVal, true); 

            string str = string.Empty;
            try
            {
                // XmlDictionaryReaderQuotas.Max lifts the reader's size limits, so large JSON is
                // not rejected by the default quotas.
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
                {
                    XElement xml = XElement.Load(reader);
                    str = xml.ToString();
                    result.XmlDocument.LoadXml(xml.ToString());
                }
            }
            catch (Exception e)
            {
                result.Error = e.Message;
            }
            return result;
        }
    }
}
