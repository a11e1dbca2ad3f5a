/*
 * Wraps a native Crypt32 certificate context handle and reads its properties, tests for a CNG key
 * and acquires that key. Property reads use two calls: a size query with no buffer, then a call
 * that fills a buffer of that size. The constructor is private, so instances come only from
 * interop marshaling, and the context is freed through CertFreeCertificateContext when the handle
 * is released.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    using Microsoft.Win32.SafeHandles;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Cng;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates;
    using Garnerex.DormeTra.ConfigManager.Shared.NativeInterop;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Win32 ERROR_MORE_DATA. On the size query it is treated like success, meaning the
        /// property exists.
        /// </summary>
        private const int ErrorMoreData = 234;

        private SafeCertContextHandle() : base(true)
        { }

        protected override bool ReleaseHandle()
        {
            return Crypt32.CertFreeCertificateContext(handle);
        }

        [SecurityCritical, SecuritySafeCritical]
        public bool HasCngKey(X509Certificate2 certificate)
        {
            GC.KeepAlive(certificate);
            using var duplicatedHandle = Crypt32.CertDuplicateCertificateContext(certificate.Handle);
            if (HasCertificateProperty(CertificateProperty.KeyProvInfo))
            {
                return GetCertificateProperty<CryptKeyProvInfo>(CertificateProperty.KeyProvInfo).dwProvType == 0;
            }

            return false;
        }

        [SecurityCritical]
        public bool HasCertificateProperty(CertificateProperty property)
        {
            byte[]? propertyData = null;
            int pdwDataLen = 0;

            var result = Crypt32.CertGetCertificateContextProperty(this, property, propertyData, ref pdwDataLen);
            return result || Marshal.GetLastWin32Error() == ErrorMoreData;
        }

        [SecurityCritical]
        public byte[] GetCertificateProperty(CertificateProperty property)
        {
            byte[]? propertyData = null;
            int pdwDataLen = 0;

            if (!Crypt32.CertGetCertificateContextProperty(this, property, propertyData, ref pdwDataLen)
                && Marshal.GetLastWin32Error() != ErrorMoreData)
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            propertyData = new byte[pdwDataLen];
            if (!Crypt32.CertGetCertificateContextProperty(this, property, propertyData, ref pdwDataLen))
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            return propertyData;
        }

        /// <summary>
        /// Reads the raw property bytes as a T laid out from offset 0 and ignores any bytes past
        /// its marshaled size.
        /// </summary>
        public T GetCertificateProperty<T>(CertificateProperty property) where T : struct
        {
            byte[] data = GetCertificateProperty(property);
            // The structure is read only when the data holds at least sizeof(T) bytes. Otherwise
            // default(T) is returned. Empty data therefore never reaches the pin of data[0].
            if (data.Length >= Marshal.SizeOf(typeof(T)))
            {
                unsafe
                {
                    fixed (byte* p = &data[0])
                    {
                        return (T)Marshal.PtrToStructure(new IntPtr(p), typeof(T));
                    }
                }
            }

            return default(T);
        }

        [SecurityCritical]
        public SafeNCryptKeyHandle AcquireCngPrivateKey()
        {
            bool mustFree = true;
            SafeNCryptKeyHandle privateKey = null;
            // Prepares a constrained region so the finally block below runs reliably and the
            // reference step is not skipped.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                int keySpec = 0;

                if (!Crypt32.CryptAcquireCertificatePrivateKey(
                       this,
                       CertificateKeyOptions.OnlyNCryptKeyFlag,
                       IntPtr.Zero,
                       out privateKey,
                       out keySpec,
                       out mustFree))
                {
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }

                return privateKey;
            }
            finally
            {
                // When mustFree is false, the certificate context keeps ownership of the key. The
                // added reference stops the returned SafeHandle from freeing the key when it is
                // disposed. If acquisition fails, the exception still passes through this block.
                if (privateKey != null && !mustFree)
                {
                    bool ignored = false;
                    privateKey.DangerousAddRef(ref ignored);
                }
            }
        }
    }
}
