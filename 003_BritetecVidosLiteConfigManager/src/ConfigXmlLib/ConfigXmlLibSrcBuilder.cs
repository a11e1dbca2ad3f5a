using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    /// <summary>
    /// Writes the source of a hook library: every cssrc snippet of the page files, renamed to its
    /// HK_ name, as a method of class ConfigXmlLib derived from ConfigXmlLibBase.
    /// </summary>
    public class ConfigXmlLibSrcBuilder
    {
        private static readonly Regex s_methodName = new Regex(@"^\s*(?:(?:private|protected|public|internal|static|override|virtual|async)\s+)*[\w\.<>\[\],]+\s+(\w+)\s*\(");

        private readonly Dictionary<string, ConfigXmlCsSrc> m_cssrc;
        private readonly string m_path;
        private readonly string m_name;
        private readonly string m_signature;

        public StringBuilder Errors { get; } = new StringBuilder();

        /// <param name="signature">Signature written into the library; null: computed from the
        /// snippet keys as ConfigXmlCollection.Signature does.</param>
        public ConfigXmlLibSrcBuilder(Dictionary<string, ConfigXmlCsSrc> cssrc, string path, string name, string signature)
        {
            m_cssrc = cssrc ?? new Dictionary<string, ConfigXmlCsSrc>();
            m_path = path;
            m_name = name;
            m_signature = signature ?? Cryptography.ComputeSHA1(string.Concat(m_cssrc.Keys) + Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Name of the first method a snippet declares, e.g. "OnGuiAction" for
        /// "void OnGuiAction() {...}"; "" when it declares none.
        /// </summary>
        public static string GetMethodName(string source)
        {
            Match m = s_methodName.Match(source ?? "");
            return m.Success ? m.Groups[1].Value : "";
        }

        public string FileName => Path.Combine(m_path, m_name + ".cs");

        public bool CreateSource()
        {
            var sb = new StringBuilder();
            sb.AppendLine("using System;");
            sb.AppendLine("using System.Collections.Generic;");
            sb.AppendLine("using System.Linq;");
            sb.AppendLine("using System.Windows.Forms;");
            sb.AppendLine();
            sb.AppendLine("namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {");
            sb.AppendLine("\tpublic partial class ConfigXmlLib : ConfigXmlLibBase {");
            sb.AppendLine($"\t\tpublic override string Signature {{ get {{ return \"{m_signature}\"; }} }}");
            sb.AppendLine();
            sb.AppendLine("\t\tpublic ConfigXmlLib() {");
            sb.AppendLine("\t\t}");
            foreach (ConfigXmlCsSrc cs in m_cssrc.Values.OrderBy(c => c.HK, StringComparer.Ordinal))
            {
                sb.AppendLine();
                sb.AppendLine("\t\t" + cs.SourceCode.Trim());
            }
            sb.AppendLine("\t}");
            sb.AppendLine("}");
            try
            {
                Directory.CreateDirectory(m_path);
                File.WriteAllText(FileName, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                Errors.AppendLine(e.Message);
                return false;
            }
            return true;
        }
    }
}
