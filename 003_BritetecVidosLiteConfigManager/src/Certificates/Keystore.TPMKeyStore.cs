/*
 * Restricts the certificate-store key store to a TPM key storage provider, taking the first
 * installed provider whose name looks like a TPM; it is built with topLevel false to serve as a
 * software store's AdditionalStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
  /// <summary>
  /// Key store using the TPM key storage providers,
  /// for example Microsoft Platform Crypto Provider.
  /// </summary>
  public class TPMKeyStore : SoftwareKeyStore
  {
    private static List<string> s_keyStoreProviders;


    public override List<string> KeyStoreProviders
    {
      get
      {
        if (s_keyStoreProviders == null)
        {
          // Computed once for all instances: keeps the providers for which IsTPM is true and drops
          // duplicate names.
          s_keyStoreProviders = new List<string>(CngHelper.StorageProviders).Where(p => this.IsTPM(p)).ToList();
          s_keyStoreProviders = s_keyStoreProviders.Distinct().ToList();
        }

        return s_keyStoreProviders;
      }
    }

    public bool IsTPM(string providerName)
    {
      providerName = providerName.ToLower();
      // This is a case-insensitive substring test, e.g. "Example TPM Provider" lowercases to
      // "example tpm provider" and matches on "tpm".
      return providerName.Contains("platform") || providerName.Contains("tpm"); // for example Infineon (TPM)
    }

    public override string Name
    {
      get
      {
        return "TPM";
      }
    }

    protected override string DefaultKSP
    {
      get
      {
        // Already used while the base constructor calls GetKeys; it is null when no TPM provider
        // is installed, which makes CurrentKSP empty so that no keys are listed.
        return this.KeyStoreProviders.FirstOrDefault();
      }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public TPMKeyStore(string target) : base(target, false)
    {
    }
  }
}
