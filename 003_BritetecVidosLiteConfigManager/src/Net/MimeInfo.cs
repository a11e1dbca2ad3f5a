/*
 * Collects content-disposition and content-type parameters and renders each set as one header
 * value, joining parts with "; " and writing a parameter as key="value". Dispositions are keyed,
 * so a key appears once. Content types are kept as a list in the order they were added and may
 * repeat.
 */
using System.Text;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class MimeInfo
    {
        /// <summary>
        /// Entries with a null value, from the one-argument AddContentDisposition, print as the
        /// bare key; e.g. entries form-data and name/"f1" give the parts form-data and name="f1".
        /// An empty collection returns an empty string.
        /// </summary>
        public string GetContentDispositions()
        {
            StringBuilder returnStr = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in m_contentDisposition)
            {
                if (returnStr.Length > 0)
                {
                    returnStr.Append("; ");
                }

                if (pair.Value == null)
                {
                    returnStr.Append(pair.Key);
                }
                else
                {
                    returnStr.AppendFormat(formatContentDisposition, pair.Key, pair.Value);
                }
            }
            return returnStr.ToString();
        }

        /// <summary>
        /// Returns the empty string both when the key is absent and when it was stored as a bare
        /// flag with a null value.
        /// </summary>
        public string GetContentDisposition(string key)
        {
            string val;
            if (m_contentDisposition.TryGetValue(key, out val) == true && val != null)
            {
                return string.Format(formatContentDisposition, key, val);
            }
            return string.Empty;
        }

        public string GetContentTypes()
        {
            string returnStr = "";

            foreach (string type in m_contentType)
            {
                if (returnStr.Length > 0)
                {
                    returnStr += "; ";
                }

                returnStr += type;
            }

            return returnStr;
        }

        /// <summary>
        /// Overwrites the value of an existing key instead of failing.
        /// </summary>
        public void AddContentDisposition(string key, string val)
        {
            if (m_contentDisposition.ContainsKey(key) == true)
            {
                m_contentDisposition[key] = val;
            }
            else
            {
                m_contentDisposition.Add(key, val);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key already exists, unlike the
        /// two-argument overload.
        /// </summary>
        public void AddContentDisposition(string val)
        {
            m_contentDisposition.Add(val, null);
        }

        public void AddContentType(string key, string val)
        {
            // Formats the pair at once; e.g. ("charset", "utf-8") stores charset="utf-8".
            m_contentType.Add(key + "=\"" + val + "\"");
        }

        public void AddContentType(string val)
        {
            m_contentType.Add(val);
        }

        #region Data

        const string formatContentDisposition = "{0}=\"{1}\"";

        private Dictionary<string, string> m_contentDisposition = new Dictionary<string, string>();

        private List<string> m_contentType = new List<string>();

        #endregion
    }
}
