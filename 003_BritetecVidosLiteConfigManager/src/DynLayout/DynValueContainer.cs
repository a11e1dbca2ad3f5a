namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// A value of the page without a visible control: it is loaded and saved like any other
    /// control, and scripts and other controls read it.
    /// </summary>
    public class DynValueContainer : DynControl<object>
    {
        private static ClassInfo s_classInfo;

        public static ClassInfo GetClassInfo()
        {
            if (s_classInfo == null)
            {
                s_classInfo = new ClassInfo("valuecontainer", a => new DynValueContainer());
            }
            return s_classInfo;
        }

        public override ClassInfo ClassInfo => GetClassInfo();
    }
}
