/*
 * Wraps a PolicyInfo control as a dynamic layout element named "passwordpolicy", using one lazily
 * built, shared ClassInfo whose factory ignores its attributes and serves as both the desktop and
 * web creation hook.
 */
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynPasswordPolicy : DynControl<PolicyInfo>
    {
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Every instance returns the same static ClassInfo, so the type is described only once.
        /// </summary>
        override public ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynPasswordPolicy();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("passwordpolicy");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public DynPasswordPolicy() : base()
        {
            m_control = new PolicyInfo(8);
        }
    }
}
