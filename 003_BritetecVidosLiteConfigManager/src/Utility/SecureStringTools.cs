using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Passwords and tokens are kept in SecureStrings; these helpers make them from text and hand
    /// their plain text to a callback. The unmanaged copy made for that is zeroed when the callback
    /// returns; callers wipe their own managed copies with Overwrite.
    /// </summary>
    public static class SecureStringTools
    {
        /// <summary>
        /// A SecureString holding text; readOnly locks it against later changes.
        /// </summary>
        public static SecureString SecureString(string text, bool readOnly = false)
        {
            var secure = new SecureString();
            if (text != null)
            {
                foreach (char c in text)
                    secure.AppendChar(c);
            }
            if (readOnly)
                secure.MakeReadOnly();
            return secure;
        }

        public static void Use(SecureString secure, Action<string> action)
        {
            Use(secure, plain =>
            {
                action(plain);
                return true;
            });
        }

        /// <summary>
        /// Calls func with the plain text ("" for null) and returns its result.
        /// </summary>
        public static T Use<T>(SecureString secure, Func<string, T> func)
        {
            if (secure == null || secure.Length == 0)
                return func("");
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return func(Marshal.PtrToStringUni(ptr, secure.Length));
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// For callers that keep the plain text, e.g. in a text box or a request header.
        /// </summary>
        public static void UseUnsafe(SecureString secure, Action<string> action)
        {
            Use(secure, action);
        }

        public static string GetString(SecureString secure)
        {
            return Use(secure, plain => plain);
        }

        public static byte[] GetUTF8Array(SecureString secure)
        {
            return Use(secure, plain => Encoding.UTF8.GetBytes(plain));
        }

        /// <summary>
        /// Writes the first length characters as ASCII bytes into arr from offset on.
        /// </summary>
        public static void FillASCIArray(SecureString secure, ref byte[] arr, int offset, int length)
        {
            byte[] target = arr;
            Use(secure, plain => Encoding.ASCII.GetBytes(plain, 0, Math.Min(length, plain.Length), target, offset));
        }

        /// <summary>
        /// Puts the characters of source into target from position pos on, replacing what stands
        /// there, e.g. the mask of a password inside a URL.
        /// </summary>
        public static void SetAt(SecureString source, SecureString target, int pos)
        {
            Use(source, plain =>
            {
                for (int i = 0; i < plain.Length; i++)
                {
                    if (pos + i < target.Length)
                        target.SetAt(pos + i, plain[i]);
                    else
                        target.AppendChar(plain[i]);
                }
            });
        }

        /// <summary>
        /// Null and empty count as equal.
        /// </summary>
        public static bool IsEqual(SecureString a, SecureString b)
        {
            return Use(a, plainA => Use(b, plainB => plainA == plainB));
        }

        public static bool IsEqual(SecureString a, string b)
        {
            return Use(a, plainA => plainA == (b ?? ""));
        }

        /// <summary>
        /// One '*' per character, for showing that a password is set.
        /// </summary>
        public static string Mask(SecureString secure)
        {
            return new string('*', secure == null ? 0 : secure.Length);
        }

        /// <summary>
        /// Overwrites the characters of a string that held a secret with zeros. Interned strings
        /// (literals) are shared, so they are left alone.
        /// </summary>
        public static unsafe void Overwrite(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsInterned(text) != null)
                return;
            fixed (char* p = text)
            {
                for (int i = 0; i < text.Length; i++)
                    p[i] = '\0';
            }
        }
    }
}
