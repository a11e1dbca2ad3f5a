/*
 * Lists the names of every CNG algorithm that bcrypt.dll reports across all seven operation
 * classes. Each name is copied into a managed list before the native buffer is freed.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.NativeInterop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public static class CngAlgorithmLister
    {
        /// <summary>
        /// Operation class bits for BCryptEnumAlgorithms. They are combined with OR so one call
        /// covers every class.
        /// </summary>
        private const uint BCRYPT_CIPHER_OPERATION = 0x00000001;
        private const uint BCRYPT_HASH_OPERATION = 0x00000002;
        private const uint BCRYPT_ASYMMETRIC_ENCRYPTION_OPERATION = 0x00000004;
        private const uint BCRYPT_SECRET_AGREEMENT_OPERATION = 0x00000008;
        private const uint BCRYPT_SIGNATURE_OPERATION = 0x00000010;
        private const uint BCRYPT_RNG_OPERATION = 0x00000020;
        private const uint BCRYPT_KEY_DERIVATION_OPERATION = 0x00000040;

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptEnumAlgorithms(uint dwAlgOperations, out uint pAlgCount, out IntPtr ppAlgList, uint dwFlags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptFreeBuffer(IntPtr pvBuffer);

        /// <summary>
        /// Field order mirrors the native identifier record, so Marshal.SizeOf gives the stride
        /// between array elements: 16 bytes on 64-bit, a pointer plus two uints.
        /// </summary>
        private struct BCRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszName;

            public uint dwClass;

            public uint dwFlags;
        }

        public static IEnumerable<string> ListCngAlgorithms()
        {
            var algorithms = new List<string>();
            int status;
            status = BCryptEnumAlgorithms(BCRYPT_CIPHER_OPERATION | BCRYPT_HASH_OPERATION | BCRYPT_ASYMMETRIC_ENCRYPTION_OPERATION | BCRYPT_SECRET_AGREEMENT_OPERATION | BCRYPT_SIGNATURE_OPERATION | BCRYPT_RNG_OPERATION | BCRYPT_KEY_DERIVATION_OPERATION, out uint algCount, out IntPtr algList, 0);
            // Any nonzero status, or a null list, throws with the status in hex. A null list with
            // status 0 reports 0x0.
            if (status != 0 || algList == IntPtr.Zero)
            {
                throw new Exception($"BCryptEnumAlgorithms failed: 0x{status:X}");
            }
           
            try
            {
                int structSize = Marshal.SizeOf<BCRYPT_ALGORITHM_IDENTIFIER>();
                // Element i sits at algList + i * structSize. PtrToStructure copies the
                // wide-string name into a managed string, so the list stays valid after the free.
                for (int i = 0; i < algCount; i++)
                {
                    BCRYPT_ALGORITHM_IDENTIFIER alg = Marshal.PtrToStructure<BCRYPT_ALGORITHM_IDENTIFIER>(IntPtr.Add(algList, i * structSize));
                    algorithms.Add(alg.pszName);
                }
            }
            finally
            {
                // Frees the native array even if marshaling throws partway through.
                BCryptFreeBuffer(algList);
            }

            return algorithms;
        }
    }
}
