/*
 * Implements the dispose pattern for subclasses: Dispose and the finalizer both call
 * Dispose(bool), which acts only once because of the flag, and Dispose also suppresses
 * finalization.
 */
using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Disposable
{
    public abstract class SafeDisposable : ISafeDisposable
    {
        private bool _disposed;

        ~SafeDisposable()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }
    }
}
