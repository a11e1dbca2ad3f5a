/*
 * Moves text between SecureString and managed strings, and overwrites the managed copy in place
 * with the repeating DEAD byte pattern once it is no longer needed. Use decrypts into an unmanaged
 * buffer and hands a managed string to the action. It then overwrites that string and zero-frees
 * the buffer. SecureString copies a pinned string's characters and can overwrite the source
 * string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class SecureStringExtensions
    {
        public static void Use(this SecureString value, Action<string> action)
        {
            var valueIntPtr = IntPtr.Zero;
            try
            {
                valueIntPtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                var valueStr = Marshal.PtrToStringUni(valueIntPtr);
                // If the action throws, the overwrite is skipped, but the outer finally still
                // zero-frees the unmanaged buffer.
                action(valueStr);

                var handle = GCHandle.Alloc(valueStr, GCHandleType.Pinned);
                try
                {
                    var ptr = handle.AddrOfPinnedObject();
                    // Length * 2 because each UTF-16 char takes two bytes; e.g. 5 chars cover
                    // bytes 0 to 9, which get DEAD[0..9], and beyond 16 bytes the pattern wraps
                    // via i % DEAD_LENGTH.
                    for (int i = 0; i < valueStr.Length * 2; i++)
                    {
                        Marshal.WriteByte(ptr, i, DEAD[i % DEAD_LENGTH]);
                    }
                }
                finally
                {
                    handle.Free();
                }
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valueIntPtr);
            }
        }

        private static readonly byte[] DEAD = new byte[] { 0x0F, 0x0E, 0x0E, 0x0D, 0x0F, 0x0A, 0x0C, 0x0E, 0x0C, 0x0A, 0x0F, 0x0E, 0x0B, 0x0E, 0x0E, 0x0F };

        private static readonly int DEAD_LENGTH = DEAD.Length;

        public static unsafe SecureString SecureString(string value, bool overwrite = false)
        {
            SecureString secureString = null;
            // Pinning keeps the string from moving while its address is used as a char pointer.
            var pinned = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                var ptr = pinned.AddrOfPinnedObject();
                var wPtr = (char*)ptr;
                secureString = new SecureString(wPtr, value.Length);

                if (overwrite)
                {
                    for (int i = 0; i < value.Length * 2; i++)
                    {
                        Marshal.WriteByte(ptr, i, DEAD[i % DEAD_LENGTH]);
                    }
                }
            }
            finally
            {
                pinned.Free();
            }

            return secureString;
        }
    }
}
