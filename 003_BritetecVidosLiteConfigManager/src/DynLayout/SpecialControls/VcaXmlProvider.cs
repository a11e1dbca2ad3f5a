/*
 * Defines a layout control that keeps whatever object arrives under the id "Control", as
 * VcaProfiles passes itself to controls registered with the key "Master". Its ClassInfo is built
 * once and cached.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Britetec.RcpPlus;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Utility;
    using Britetec.VidosLite.ConfigManager;
    using static Ixdalin.VCAConfiguration;

    public class VcaXmlProvider : DynControl<VcaProfile>
    {
        private static ClassInfo m_classInfo;

        #region class info
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();

                m_classInfo.SetName("vcaxmlprovider");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            VcaXmlProvider ctrl = new VcaXmlProvider();

            return ctrl;
        }
        #endregion

        /// <summary>
        /// Any id other than "Control" is ignored, and the value is stored as given.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (id == "Control")
            {
                m_control = val;
            }
        }
    }
}
