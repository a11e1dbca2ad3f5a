namespace Garnerex.DormeTra.ConfigManager.Shared.NativeInterop
{
    using System;
    using System.Runtime.InteropServices;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Cng;
    using Garnerex.DormeTra.ConfigManager.Shared.Models;
    using Microsoft.Win32.SafeHandles;

    [Flags]
    public enum CryptEncodingFlags : uint
    {
        X509_ASN_ENCODING = 0x00000001,
        PKCS_7_ASN_ENCODING = 0x00010000
    }

    [Flags]
    public enum CryptDecodeFlags : uint
    {
        None = 0
    }

    /// <summary> Certificate functions of crypt32.dll. </summary>
    public static class Crypt32
    {
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern SafeCertContextHandle CertDuplicateCertificateContext(IntPtr certContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertFreeCertificateContext(IntPtr certContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertGetCertificateContextProperty(SafeCertContextHandle certContext, CertificateProperty propId,
            [Out] byte[] data, ref int dataLength);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptAcquireCertificatePrivateKey(SafeCertContextHandle certContext, CertificateKeyOptions flags,
            IntPtr reserved, out SafeNCryptKeyHandle key, out int keySpec, [MarshalAs(UnmanagedType.Bool)] out bool callerFreeProv);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDecodeObject(CryptEncodingFlags encodingType, IntPtr structType, IntPtr encoded, int encodedLength,
            CryptDecodeFlags flags, IntPtr decoded, ref uint decodedLength);

        [DllImport("crypt32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptExportPublicKeyInfoEx(IntPtr key, uint keySpec, uint encodingType, string publicKeyObjId,
            uint flags, IntPtr auxInfo, IntPtr publicKeyInfo, ref uint publicKeyInfoLength);
    }
}
