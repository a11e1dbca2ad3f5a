namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    /// <summary>
    /// The BiCom commands (format, server, object and member: the 8 hex digits after "bicom:")
    /// whose replies fill the BiCom device properties.
    /// </summary>
    public static class BiComOpCode
    {
        /// <summary>Frontend type, read as "bicom:0002010001us".</summary>
        public const string NUM_TYPE = "00020100";
        public const string NUM_SW_VERSION = "00020110";
        public const string NUM_HW_VERSION = "00020120";
        public const string NUM_ILLUMINATOR_SETUP = "00040412";
        /// <summary>Image pipe features of a camera, read as "bicom:0004052001a".</summary>
        public const string NUM_ISP_GxP_CAPIBILITIES = "00040520";
        public const string NUM_CAMMODEL_CAPIBILITIES = "00040521";
    }

    /// <summary>Status of a BiCom answer in ValueOptions.Status.</summary>
    public static class ErrorCodeEn
    {
        public const int NoError = 0;
    }
}
