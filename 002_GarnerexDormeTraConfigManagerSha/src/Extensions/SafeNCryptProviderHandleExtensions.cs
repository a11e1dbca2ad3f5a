/*
 * Lists key names and algorithm names from an NCrypt storage provider by reading the native
 * buffers by hand. GetKeys calls NCryptEnumKeys repeatedly, reads the name pointer at offset 0 of
 * each returned structure, frees each one, and frees the enumeration state at the end.
 * GetSupportedAlgorithms makes one call that returns an array and steps through it with a computed
 * stride.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Constants;
using Garnerex.DormeTra.ConfigManager.Shared.NativeInterop;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class SafeNCryptProviderHandleExtensions
    {
        public static IEnumerable<string> GetKeys(this SafeNCryptProviderHandle prov, string context = null)
        {
            var listOfKeyNames = new List<string>();
            var enumStateHandle = IntPtr.Zero;
            IntPtr keyNameInfo;

            while (true)
            {
                // enumStateHandle carries the position from one call to the next, so the same
                // variable is passed every time.
                var status = NCrypt.NCryptEnumKeys(prov, context, out keyNameInfo, ref enumStateHandle, 0);
                // Any non-zero status, including the end-of-list code, ends the loop, so names
                // read before an error are still returned.
                if (status != 0 )
                    break;
                
                // dereference the struct by hand :  first field starts at offset 0, and is a wchar_t*
                string keyname = Marshal.PtrToStringUni(Marshal.ReadIntPtr(keyNameInfo, 0));

                listOfKeyNames.Add(keyname);

                NCrypt.NCryptFreeBuffer(keyNameInfo);
            }

            // free state handle and return
            if (enumStateHandle != IntPtr.Zero)
                NCrypt.NCryptFreeBuffer(enumStateHandle);

            return listOfKeyNames;
        }

        public static IEnumerable<string> GetSupportedAlgorithms(this SafeNCryptProviderHandle handle, int operation = CryptoConstants.CryptSignatureOperation)
        {
            var algorithmNames = new List<string>();
            int algCount;
            IntPtr algorithmPointer;
            NCrypt.NCryptEnumAlgorithms(handle, operation, out algCount, out algorithmPointer, 0);

            // One entry is two pointers plus eight bytes, e.g. 8 * 2 + 8 = 24 bytes on a 64-bit
            // process and 16 on a 32-bit one.
            var sizeOfStructBCRYPT_ALGORITHM_IDENTIFIER = Marshal.SizeOf(typeof(IntPtr)) * 2 + 8;

            for (var i = 0; i < algCount; i++)
            {
                // dereference the struct by hand :  first field starts at offset 0, and is a wchar_t*
                var algName = Marshal.ReadIntPtr(algorithmPointer + sizeOfStructBCRYPT_ALGORITHM_IDENTIFIER * i);

                try
                {
                    algorithmNames.Add(Marshal.PtrToStringUni(algName));
                }
                catch (System.Exception)
                {
                    //Skip entries that cannot be appended
                }
            }

            // The whole array is freed once, after every name has been copied into a managed
            // string.
            NCrypt.NCryptFreeBuffer(algorithmPointer);
            return algorithmNames;
        }
    }
}
