using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Disposable
{
    /// <summary> An object that releases its resources once, by Dispose or by its finalizer. </summary>
    public interface ISafeDisposable : IDisposable
    {
    }
}
