namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The logging page: the texts of the configuration seal state ({0} is the time the seal was
    /// set).
    /// </summary>
    public class CmLogging
    {
        public static readonly string SealValid = tr("Configuration sealed since {0}; the seal is intact.");
        public static readonly string SealBroken = tr("Configuration sealed since {0}; the seal is broken.");

        private static string tr(string text)
        {
            return Translator.Translate("CmLogging", text);
        }
    }
}
