using System;
using System.ComponentModel;

/// <summary>
/// Lets the arguments of BeginInvoke on a synchronizing object be given one by one, or left out.
/// </summary>
public static class SynchronizeInvokeExtensions
{
    public static IAsyncResult BeginInvoke(this ISynchronizeInvoke sync, Delegate method, params object[] args)
    {
        return sync.BeginInvoke(method, args);
    }
}
