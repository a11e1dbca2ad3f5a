/*
 * Lets a SecureString call SecureStringTools directly, with each method passing its arguments and
 * result straight through.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Utility;

/// <summary>
/// SecureStringTools called on the SecureString itself.
/// </summary>
public static class SecureStringExtensions
{
    public static string GetString(this SecureString secure)
    {
        return SecureStringTools.GetString(secure);
    }

    public static T Use<T>(this SecureString secure, Func<string, T> func)
    {
        return SecureStringTools.Use(secure, func);
    }

    public static void UseUnsafe(this SecureString secure, Action<string> action)
    {
        SecureStringTools.UseUnsafe(secure, action);
    }

    /// <summary>
    /// The Func returning a Task is handed to SecureStringTools.Use, and the resulting task is
    /// returned as is.
    /// </summary>
    public static Task UseAsync(this SecureString secure, Func<string, Task> func)
    {
        return SecureStringTools.Use(secure, func);
    }
}
