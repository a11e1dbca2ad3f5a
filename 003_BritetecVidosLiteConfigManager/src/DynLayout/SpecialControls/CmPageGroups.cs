namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The SNMP page of RCP+ devices: a group of setting controls, each of which loads and saves its own value through
    /// its protocol manager.
    /// </summary>
    public class CmSNMP : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public CmSNMP()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("CmSNMP", a => new CmSNMP()));
        }
    }

    /// <summary>
    /// The open API page: a group of setting controls, each of which loads and saves its own value through
    /// its protocol manager.
    /// </summary>
    public class CmOpenApi : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public CmOpenApi()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("CmOpenApi", a => new CmOpenApi()));
        }
    }

    /// <summary>
    /// The page of the licenses installed from the licensing service: a group of setting controls, each of which loads and saves its own value through
    /// its protocol manager.
    /// </summary>
    public class CmCBSLicenses : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public CmCBSLicenses()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("CmCBSLicenses", a => new CmCBSLicenses()));
        }
    }

    /// <summary>
    /// The display stamping page of camera managers: a group of setting controls, each of which loads and saves its own value through
    /// its protocol manager.
    /// </summary>
    public class CmDisplayStamping : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public CmDisplayStamping()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("cmdisplaystamping", a => new CmDisplayStamping()));
        }
    }

    /// <summary>
    /// The display stamping page: a group of setting controls, each of which loads and saves its own value through
    /// its protocol manager.
    /// </summary>
    public class DisplayStamping : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public DisplayStamping()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("displaystamping", a => new DisplayStamping()));
        }
    }
}
