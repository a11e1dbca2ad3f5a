using System;

using Microsoft.Win32.SafeHandles;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    //
    //  An instance of this class represents a temporary CNG key.
    //  After the key is created its handle can be opened as a CngKey.
    //  The key is deleted again when the instance is disposed.
    //
    public class TmpCngKey : IDisposable
    {
        /// <summary>
        /// Invalid if creation failed; callers must check IsInvalid before use.
        /// </summary>
        public SafeNCryptKeyHandle handle;

        /// <summary>
        /// Creates a persisted key in the provider but does not finalize it, so key properties can
        /// be read without generating key material.
        /// </summary>
        public TmpCngKey(SafeNCryptProviderHandle providerHandle, String name, String algorithm)
        {
            Crypto.NCryptCreatePersistedKey(providerHandle, out handle, algorithm, name, 0, 0);
        }

        public void Dispose()
        {
            if (!handle.IsInvalid)
            {
                Crypto.NCryptDeleteKey(handle, 0);
                handle.SetHandleAsInvalid();
            }
        }
    }
}
