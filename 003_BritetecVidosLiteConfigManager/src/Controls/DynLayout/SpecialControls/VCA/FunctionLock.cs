namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    /// <summary>Profiles a VCA function can lock (ProfileLock.TargetProfile values).</summary>
    public static class FunctionLock
    {
        public static class ProfileType
        {
            /// <summary>Profile 0, the configuration the camera runs and streams metadata from.</summary>
            public const int DataSource = 0;
        }
    }
}
