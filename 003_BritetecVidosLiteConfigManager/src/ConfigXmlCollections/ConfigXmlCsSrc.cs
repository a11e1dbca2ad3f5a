/*
 * Carries one piece of C# source tied to a configuration node: a value named HK, the method name
 * given on parsing, a second method name and the source text. All four are plain strings that
 * start empty. The copy constructor copies the four strings from another instance and keeps the
 * empty defaults when given null. ConfigXmlNode uses it to copy each entry of its per-method
 * source dictionary.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlCsSrc
    {
        /// <summary>
        /// Starts as an empty string rather than null, so readers get "" until a value is set.
        /// </summary>
        private string m_hk = "";

        private string m_methodNameOrig = "";

        private string m_methodNameHK = "";

        private string m_sourceCode = "";

        public string HK
        {
            get
            {
                return m_hk;
            }
            set
            {
                m_hk = value;
            }
        }

        /// <summary>
        /// Returns the name of the method specified on parsing
        /// </summary>
        public string MethodNameOrig
        {
            get
            {
                return m_methodNameOrig;
            }
            set
            {
                m_methodNameOrig = value;
            }
        }

        public string MethodNameHK
        {
            get
            {
                return m_methodNameHK;
            }
            set
            {
                m_methodNameHK = value;
            }
        }


        /// <summary>
        /// Return the source code of the method
        /// </summary>
        public string SourceCode
        {
            get
            {
                return m_sourceCode;
            }
            set
            {
                m_sourceCode = value;
            }
        }

        public ConfigXmlCsSrc()
        {
        }

        /// <summary>
        /// A null source leaves every field at its empty default instead of throwing.
        /// </summary>
        public ConfigXmlCsSrc(ConfigXmlCsSrc configXmlCsSrc)
        {
            if (configXmlCsSrc == null)
            {
                return;
            }
            m_hk = configXmlCsSrc.HK;
            // Reads the other instance's private fields directly; this gives the same values as
            // the public properties, which only pass through.
            m_methodNameOrig = configXmlCsSrc.m_methodNameOrig;
            m_methodNameHK = configXmlCsSrc.m_methodNameHK;
            m_sourceCode = configXmlCsSrc.SourceCode;
        }
    }
}
