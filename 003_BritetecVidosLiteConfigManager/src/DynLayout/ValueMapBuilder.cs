/*
 * Builds a value map of key=value pairs joined by "|". AddItem("a","1") followed by AddItem("b=2")
 * gives "a=1|b=2", and GetFirstKey returns "a" for it. GetFirstKey returns an empty string for
 * null or empty input.
 */
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class ValueMapBuilder
    {
        public string Value { get { return m_valMap.ToString(); } }
        private StringBuilder m_valMap = new StringBuilder();

        public ValueMapBuilder() { }

        public void AddItem(string key, string val)
        {
            if (m_valMap.Length > 0)
                m_valMap.Append("|");

            m_valMap.Append(key + "=" + val);
        }

        public void AddItem(string keyAndVal)
        {
            if (m_valMap.Length > 0)
                m_valMap.Append("|");

            m_valMap.Append(keyAndVal);
        }

        public static string GetFirstKey(string valueMap)
        {
            if (string.IsNullOrEmpty(valueMap))
                return "";

            // Text is never escaped, so a "|" or "=" inside a key or value changes how the map
            // splits.
            var splitted = valueMap.Split("|".ToCharArray());

            if (splitted.Length == 0)
                return "";

            var keyAndVal = splitted[0].Split("=".ToCharArray());

            if (keyAndVal.Length == 0)
                return "";

            return keyAndVal[0];
        }
    }
}
