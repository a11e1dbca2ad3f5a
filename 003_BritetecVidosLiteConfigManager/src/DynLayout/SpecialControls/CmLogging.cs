namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The logging page: a group of setting controls that load and save their own values, and the
    /// texts of the configuration seal state ({0} is the time the seal was set).
    /// </summary>
    public class CmLogging : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public CmLogging()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("CmLogging", a => new CmLogging()));
        }

        public static readonly string SealValid = tr("Configuration sealed since {0}; the seal is intact.");
        public static readonly string SealBroken = tr("Configuration sealed since {0}; the seal is broken.");

        private static string tr(string text)
        {
            return Translator.Translate("CmLogging", text);
        }
    }
}
