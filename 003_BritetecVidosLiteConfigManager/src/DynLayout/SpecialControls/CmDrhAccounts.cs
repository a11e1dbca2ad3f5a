namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The accounts page of DRH recorders: a CGI page whose controls are read and written by key
    /// through the CGI file, action and query that the layout gives.
    /// </summary>
    public class CmDrhAccounts : CmCgiDrh
    {
        private static ClassInfo s_classInfo;

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static new IDynControl CreateDynControl(Attributes a)
        {
            return new CmDrhAccounts();
        }

        public static new ClassInfo GetClassInfo()
        {
            if (s_classInfo == null)
            {
                s_classInfo = new ClassInfo();
                s_classInfo.SetName("CmDrhAccounts");
                s_classInfo.createControl = CreateDynControl;
                s_classInfo.createWebControl = CreateDynControl;
            }
            return s_classInfo;
        }
    }
}
