namespace Garnerex.DormeTra.ConfigManager.Shared.NativeInterop
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary> Key storage functions of ncrypt.dll. </summary>
    public static class NCrypt
    {
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        public static extern int NCryptEnumStorageProviders(out int providerCount, out IntPtr providerList, int flags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        public static extern int NCryptEnumKeys(SafeNCryptProviderHandle provider, string scope, out IntPtr keyName,
            ref IntPtr enumState, int flags);

        [DllImport("ncrypt.dll")]
        public static extern int NCryptEnumAlgorithms(SafeNCryptProviderHandle provider, int algOperations, out int algCount,
            out IntPtr algList, int flags);

        [DllImport("ncrypt.dll")]
        public static extern int NCryptFreeBuffer(IntPtr buffer);
    }
}
