/*
 * Implements the key store contract as an empty store: it has no providers, an empty default
 * provider, is offline and lists no keys, and every certificate or key creation request fails with
 * an empty error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Key store stub without providers or keys.
    /// </summary>
    public class DummyKeyStore : KeyStore
    {
      public override List<string> KeyStoreProviders
      {
        get
        {
          return Enumerable.Empty<string>().ToList();
        }
      }

      protected override string DefaultKSP
      {
        get
        {
          return string.Empty;
        }
      }

      /// <summary>
      /// Offline together with the empty DefaultKSP makes the base GetSupportedKeys return an empty
      /// list, so TryGetCngAlgorithm always fails on this store.
      /// </summary>
      public override bool Online
      {
        get
        {
          return false;
        }
      }

      internal override IEnumerable<CngKeyData> GetKeysList(string customPasswordMessage = null)
      {
        return Enumerable.Empty<CngKeyData>();
      }

      public override bool SetCertificate(CngKeyData keyData, X509Certificate2 x509cert, out string errorMessage, string password = null)
      {
        errorMessage = string.Empty;

        return false;
      }

      public override bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, string property, IntPtr parentWindowHandle, out CngKeyData key, out string errorMessage, CngKeyUsages keyUsage = CngKeyUsages.Signing)
      {
        // Unlike SoftwareKeyStore, a failed creation here still returns a non-null key object
        // whose fields are all null.
        key = new CngKeyData(null, null, null, null);
        errorMessage = string.Empty;

        return false;
      }
    }
}
