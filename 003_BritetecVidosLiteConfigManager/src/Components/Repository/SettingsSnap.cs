using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Windows.Forms.VisualStyles;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Class contains a snapshot of RCPP Atom structure and value in time of storage
    /// </summary>
    public class SettingsSnap : ConfigDict<string, string>
    {
        /// <summary>
        /// Reads a snapshot previously written by Save.
        /// </summary>
        public static bool TryRead(string path, out SettingsSnap settings)
        {
            return MetaData.TryReadFromXml(path, out settings);
        }

        /// <summary>
        /// Returns false without writing when path is null or empty; otherwise the result of
        /// MetaData.WriteXmlAes.
        /// </summary>
        public bool Save(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            return MetaData.WriteXmlAes(path, this);
        }
    }
}
