/*
 * Pairs a configuration XML string with a group XML string; the constructor sets both, and both
 * stay as public fields.
 */
using Microsoft.Extensions.Logging;



namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigFileFilter
    {
        public string ConfigXml;

        public string GroupXml;

        public ConfigFileFilter(string configXml, string groupXml)
        {
            ConfigXml = configXml;
            GroupXml = groupXml;
        }
    }
}
