/*
 * Keeps, in one mutable object, the pieces tied to one config XML library: its source builder, a
 * CompilerResults value, the folder and file name, and the IConfigXmlLib instance; it only stores
 * what callers assign.
 */
using System;
using System.CodeDom.Compiler;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlLibBuildLoadContainer
    {
        private ConfigXmlLibSrcBuilder m_configXmlLibSrcBuilder = null;
        private CompilerResults m_configXmlLibSrcCompilerResults = null;
        /// <summary>
        /// Both path parts default to empty, so until they are set ConfigXmlLibPathFileName returns
        /// just a backslash.
        /// </summary>
        private String m_configXmlLibPath = "";
        private String m_configXmlLibFileName = "";
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        private IConfigXmlLib m_configXmlLib = null;

        public ConfigXmlLibSrcBuilder ConfigXmlLibSrcBuilder
        {
            get { return m_configXmlLibSrcBuilder; }
            set { m_configXmlLibSrcBuilder = value; }
        }

        public CompilerResults ConfigXmlLibSrcCompilerResults
        {
            get { return m_configXmlLibSrcCompilerResults; }
            set { m_configXmlLibSrcCompilerResults = value; }
        }

        public String ConfigXmlLibPath
        {
            get { return m_configXmlLibPath; }
            set { m_configXmlLibPath = value; }
        }

        public String ConfigXmlLibFileName
        {
            get { return m_configXmlLibFileName; }
            set { m_configXmlLibFileName = value; }
        }

        public String ConfigXmlLibPathFileName
        {
            // Joins with a backslash without checking either part, e.g. path C:\libs and name
            // a.dll give C:\libs\a.dll.
            get { return m_configXmlLibPath + "\\" + m_configXmlLibFileName; }
        }

        public IConfigXmlLib ConfigXmlLib
        {
            get { return m_configXmlLib; }
            set { m_configXmlLib = value; }
        }
    }
}
