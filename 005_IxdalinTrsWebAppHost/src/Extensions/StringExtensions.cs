/*
 * Moves text into a SecureString and lends it out as a plain string only for the length of a
 * callback. Afterwards, the unmanaged copy is zeroed and freed, and the managed string's
 * characters are overwritten.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

namespace Ixdalin.Trs.WebApp.Host.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// A null string gives null, and any other string gives a SecureString holding the same
    /// characters.
    /// </summary>
    [return: NotNullIfNotNull("str")]
    public static SecureString? ToSecureString(this string? str)
    {
        if (str == null)
        {
            return null;
        }

        SecureString secureString = new();
        foreach (char c in str)
        {
            secureString.AppendChar(c);
        }

        return secureString;
    }

    /// <summary>
    /// Returns without calling anything if either argument is null.
    /// </summary>
    public static async Task UseAsync(this SecureString secureString, Func<string, Task> asyncAction)
    {
        if (secureString == null || asyncAction == null)
        {
            return;
        }

        IntPtr insecureStringPtr = IntPtr.Zero;
        try
        {
            insecureStringPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            string insecureString = Marshal.PtrToStringUni(insecureStringPtr)!;

            await asyncAction(insecureString).ConfigureAwait(false);

            // The string is pinned so its character memory can be written directly without the
            // garbage collector moving it.
            GCHandle handle = GCHandle.Alloc(insecureString, GCHandleType.Pinned);
            try
            {
                IntPtr p = handle.AddrOfPinnedObject();
                // The loop covers two bytes per character and repeats the 16-byte pattern from the
                // start, so a 10-character string gets 20 bytes written.
                for (int i = 0; i < insecureString?.Length * sizeof(char); i++)
                {
                    Marshal.WriteByte(p, i, OverrideBytes[i % OverrideBytes.Length]);
                }
            }
            finally
            {
                handle.Free();
            }

            insecureString = null;
        }
        finally
        {
            // Runs even if the action throws, so the unmanaged copy is always zeroed and freed.
            Marshal.ZeroFreeGlobalAllocUnicode(insecureStringPtr);
        }
    }

    private static readonly byte[] OverrideBytes = [0xF, 0xE, 0xE, 0xD, 0xF, 0xA, 0xC, 0xE, 0xC, 0xA, 0xF, 0xE, 0xB, 0xE, 0xE, 0xF];

    public static void Use(this SecureString secureString, Action<string> action)
    {
        if (secureString == null || action == null)
        {
            return;
        }

        // Wraps the synchronous action as a completed task and blocks until UseAsync finishes.
        UseAsync(
            secureString,
            plainText =>
            {
                action(plainText);
                return Task.CompletedTask;
            })
        .GetAwaiter().GetResult();
    }
}
