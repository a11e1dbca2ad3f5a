using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    /// <summary>
    /// The positioning page: a group of setting controls, each of which loads and saves its own
    /// value through its protocol manager.
    /// </summary>
    public class Positioning : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public Positioning()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return m_classInfo ?? (m_classInfo = new ClassInfo("positioning", a => new Positioning())); }
        }
    }
}
