namespace Garnerex.DormeTra.ConfigManager.Shared.Definitions
{
    /// <summary>
    /// Device constants: the numeric descriptors that address the device's hardware as a whole or its driver,
    /// and product ids of the device type table (bits 8..15 of a device type).
    /// </summary>
    public static class DeviceConst
    {
        public static class ScopeID
        {
            public const ushort SCOPE_ID_HARDWARE = 0;
            public const ushort SCOPE_ID_DRIVER = 1;
        }

        /// <summary>
        /// CPP4_3 and CPP4_11 are the products the device code names (99 and 107); the two CPPxx
        /// families have ids of their own that no device type of this table carries.
        /// </summary>
        public enum DTProductID
        {
            CPPxx_2 = 11,
            CPPxx_4 = 13,
            CPP4_3 = 99,
            CPP4_11 = 107
        }
    }
}
