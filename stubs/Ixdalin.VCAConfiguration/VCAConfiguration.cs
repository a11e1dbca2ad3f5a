// Stand-in for the analytics configurator Ixdalin.VCAConfiguration: it keeps the configuration blocks it is given per type and id and hands them back; no rule engine runs.
using System.Collections.Generic;

namespace Ixdalin
{
    public class VCAConfiguration
    {
        public enum VcaConfigType
        {
            VCAAUTO,
            VcaConfigTypeViscaData,
            VcaConfigTypeCustomParameter
        }

        private readonly Dictionary<KeyValuePair<VcaConfigType, int>, byte[]> m_configurations = new Dictionary<KeyValuePair<VcaConfigType, int>, byte[]>();

        private VCAConfiguration(string pluginPath)
        {
            PluginPath = pluginPath;
        }

        /// <summary>The folder the analytics plugins would be loaded from.</summary>
        public string PluginPath { get; }

        public static VCAConfiguration CreateVcaConfiguration(string pluginPath)
        {
            return new VCAConfiguration(pluginPath);
        }

        public void SetConfiguration(byte[] payload, VcaConfigType type, int id)
        {
            m_configurations[new KeyValuePair<VcaConfigType, int>(type, id)] = payload;
        }

        /// <summary>The block last set for the type and id, or an empty one.</summary>
        public byte[] GetConfiguration(VcaConfigType type, int id)
        {
            return m_configurations.TryGetValue(new KeyValuePair<VcaConfigType, int>(type, id), out var payload) ? payload : new byte[0];
        }

        /// <summary>Without a rule engine there is nothing to query: the answer is empty.</summary>
        public string QueryXML(string type, string path, string xml)
        {
            return "";
        }
    }
}
