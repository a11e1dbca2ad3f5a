using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Keeps text that is stored in XML free of the characters &lt; &gt; | &amp; and ".
    /// </summary>
    public static class XmlStringValueController
    {
        private const string EvilChars = "<>|&\"";

        /// <summary>
        /// False for a typed character that must not go into a value; control keys pass.
        /// </summary>
        public static bool KeyPassed(char c)
        {
            return EvilChars.IndexOf(c) < 0;
        }

        public static bool StringPassed(string text)
        {
            return text == null || text.All(KeyPassed);
        }

        public static string RemoveEvilChars(string text, string evilChars)
        {
            return text == null ? "" : new string(text.Where(c => evilChars.IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// True when text holds none of evilChars; otherwise tells the user which of them are
        /// taken out of the value.
        /// </summary>
        public static bool CheckEvilChars(string text, string evilChars)
        {
            string found = new string((text ?? "").Where(c => evilChars.IndexOf(c) >= 0).Distinct().ToArray());
            if (found.Length == 0)
                return true;
            System.Windows.Forms.MessageBox.Show("The characters " + found + " are not allowed and are removed.", "Invalid characters",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// The element "&lt;name&gt;...&lt;/name&gt;" as it stands in a text that need not be valid
        /// XML; "" when it is not there whole.
        /// </summary>
        public static string GetNodeFromText(string text, string nodeName)
        {
            string end = "</" + nodeName + ">";
            int start = text.IndexOf("<" + nodeName + ">");
            int stop = start < 0 ? -1 : text.IndexOf(end, start);
            return stop < 0 ? "" : text.Substring(start, stop + end.Length - start);
        }
    }
}
