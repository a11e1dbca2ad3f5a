/*
 * Binds CNG keys to X.509 certificates in a Windows certificate store named by Target. Target is a
 * string of the form location_storename, such as "CurrentUser_My", or ALL for every location and
 * store name. Keys are found by reading the certificates in the store and resolving a CNG key for
 * each one via CngHelper.GetPublicKeyCNG, first with the current provider and then with the
 * AdditionalStore provider. A top-level instance owns a TPMKeyStore for the same target; the base
 * GetKeys merges in its keys, and key creation goes to it when the requested property equals its
 * Name. Certificates are matched to keys by comparing their encoded public key info bytes.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
  public class SoftwareKeyStore : KeyStore
  {
    private static string tr(string text)
    {
      return Britetec.Translator.Translate("KeyStore", text);
    }

    /// <summary>
    /// One cached store per target string, filled by Instance; calling the constructor directly
    /// bypasses this cache.
    /// </summary>
    private static Dictionary<string, SoftwareKeyStore> s_instnaces = new Dictionary<string, SoftwareKeyStore>();
    /// <summary>
    /// Shared by all software stores; TPMKeyStore reads its own static field, so the two provider
    /// lists stay separate.
    /// </summary>
    private static List<string> s_keyStoreProviders = null;

    /// <summary>
    /// Target value meaning every store location and store name: key listing scans them all, but
    /// RemoveKey skips the certificate store and SetCertificate fails, because no single store can
    /// be chosen.
    /// </summary>
    public const string ALL = "All";

    public static string CurrentUser = GetTarget(StoreLocation.CurrentUser, StoreName.My);
    public static string LocalMachine = GetTarget(StoreLocation.LocalMachine, StoreName.My);

    public SoftwareKeyStore(string target, bool topLevel)
    {
      this.Target = target;
      // Only top-level stores get a TPM companion; the TPMKeyStore itself is built with topLevel
      // false, so it has no AdditionalStore and the chain stops after one level.
      if (topLevel)
        this.AdditionalStore = new TPMKeyStore(target);
      // Loads and caches the keys for the current provider at once; AdditionalStore is assigned
      // first so that its keys are merged into this first load.
      this.GetKeys();
    }

    public static string GetTarget(StoreLocation location, StoreName name)
    {
      // Builds the string that other methods parse back by splitting on an underscore, e.g.
      // CurrentUser and My give "CurrentUser_My".
      return location.ToString() + "_" + name.ToString();
    }

    public static SoftwareKeyStore Instance(StoreLocation location, StoreName name)
    {
      SoftwareKeyStore keyStore = null;
      string target = GetTarget(location, name);
      if (!s_instnaces.TryGetValue(target, out keyStore))
      {
        keyStore = new SoftwareKeyStore(target, true);
        s_instnaces.Add(target, keyStore);
      }
      return keyStore;
    }

    public override List<string> KeyStoreProviders
    {
      get
      {
        if (s_keyStoreProviders == null)
        {
          // Lists only the software key storage provider; the list is created once, on first read.
          s_keyStoreProviders = new List<string>() { CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider };
        }
        return s_keyStoreProviders;
      }
    }

    protected override string DefaultKSP
    {
      get
      {
        return CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider;
      }
    }

    public override bool Online
    {
      get
      {
        return true;
      }
    }

    protected override void RemoveKey(CngKeyData data)
    {
      // For ALL the certificate store is left alone and only the CNG key is deleted.
      if (this.Target != ALL)
      {
        var targets = this.Target.Split("_".ToCharArray());
        // A target that does not split into exactly two parts also skips the store step and falls
        // through to deleting the key.
        if (targets.Length != 2)
          return;
        StoreLocation location = StoreLocation.CurrentUser;
        Enum.TryParse(targets[0], out location);
        X509Store store = new X509Store(targets[1], location);

        store.Open(OpenFlags.ReadWrite); // StoreLocation.CurrentUser is ok! Access is admin!
        X509Certificate2 foundCert = null;

        try
        {
          // The public key to search for comes from the entry's certificate if it has one, else
          // from its CNG key; with neither, no certificate is removed.
          CngKey cngKeyToFind = null;
          byte[] bytes = null;
          if (data.Certificate != null)
            cngKeyToFind = CngHelper.GetPublicKeyCNG(data.Certificate, new CngProvider(this.CurrentKSP), Crypto.GetAlgorithmGroup(data.Certificate));
          if (cngKeyToFind == null && data.Key != null)
            cngKeyToFind = data.Key;
          if (cngKeyToFind != null)
            bytes = CSR.PublicKeyInfoBytes(cngKeyToFind);
          if (bytes != null)
          {
            foreach (X509Certificate2 cert in store.Certificates)
            {
              CngKey cngKey = CngHelper.GetPublicKeyCNG(cert, new CngProvider(this.CurrentKSP), Crypto.GetAlgorithmGroup(cert));
              // The cheap algorithm and key size checks run before the public key info bytes are
              // encoded and compared.
              if (cngKey != null && cngKey.Algorithm == cngKeyToFind.Algorithm && cngKey.KeySize == cngKeyToFind.KeySize)
              {
                byte[] key = CSR.PublicKeyInfoBytes(cngKey);
                if (key != null && bytes != null && key.Length == bytes.Length && key.Length > 0 && key.SequenceEqual(bytes))
                {
                  CmLog.Log(LoggingType.DEBUG, string.Format("RemoveKey Certificate store {0} {1} CN:{2}", location, targets[1], cert.GetNameInfo(X509NameType.SimpleName, false)));
                  foundCert = cert;
                  break;
                }
              }
            }
          }
          if (foundCert != null)
            store.Remove(foundCert);
        }
        catch (CryptographicException)
        {
        }
        store.Close();
      }
      // The base call then deletes the CNG key itself, and listeners are told that the list
      // changed.
      base.RemoveKey(data);
      this.SendKeyListChanged();
    }

    private StoreLocation GetLocation(out string name)
    {
      // Returns CurrentUser and an empty name when Target does not split into two parts, which
      // includes ALL.
      name = string.Empty;
      StoreLocation location = StoreLocation.CurrentUser;
      var targets = this.Target.Split("_".ToCharArray());
      if (targets.Length != 2)
        return location;
      Enum.TryParse(targets[0], out location);
      name = targets[1];
      return location;
    }

    public override bool SetCertificate(CngKeyData keyData, X509Certificate2 x509cert, out string errorMessage, string password = null)
    {
      errorMessage = string.Empty;
      bool valid = true;

      // A provider recorded on the key data takes precedence over the store's current provider
      // when the private key is attached.
      string provider = this.CurrentKSP;
      if (!string.IsNullOrEmpty(keyData.Provider))
        provider = keyData.Provider;

      Crypto.SetPrivateKey(x509cert, keyData.Key, provider);
      // The certificate is attached to keyData before the ALL check, so even when that check fails
      // the caller's key data already refers to it.
      keyData.Certificate = x509cert;
      if (this.Target == SoftwareKeyStore.ALL)
        return false; // FAILS: no knowledge about location

      string name = string.Empty;
      var location = GetLocation(out name);
      X509Store store = new X509Store(name, location);
      store.Open(OpenFlags.ReadWrite);
      try
      {
        // A CryptographicException while adding becomes a false result carrying the exception
        // message; the store is closed in both cases.
        store.Add(keyData.Certificate);
      }
      catch (CryptographicException ex)
      {
        valid = false;
        errorMessage = ex.Message;
      }
      store.Close();
      return valid;
    }

    public override bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, string property, IntPtr parentWindowHandle, out CngKeyData keydata, out string errorMessage, CngKeyUsages keyUsage = CngKeyUsages.Signing)
    {
      return CreateKeyPair(algorithm, keyLength, property, parentWindowHandle, out keydata, out errorMessage, CngExportPolicies.None, keyUsage);
    }

    public bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, string property, IntPtr parentWindowHandle, out CngKeyData keydata, out string errorMessage, CngExportPolicies exportPolicy, CngKeyUsages keyUsage = CngKeyUsages.Signing)
    {
      if (algorithm == null)
      {
        keydata = null;
        errorMessage = string.Empty;
        return false;
      }
      string name = string.Empty;
      var location = GetLocation(out name);

      // Keys for LocalMachine targets are created as machine keys and all others as user keys; ALL
      // and malformed targets parse to CurrentUser and so get user keys.
      CngKeyCreationOptions options = (location == StoreLocation.LocalMachine) ? CngKeyCreationOptions.MachineKey : CngKeyCreationOptions.None;

      // The property comes from the last part of an algorithm ID in TryGetCngAlgorithm; when it
      // equals AdditionalStore.Name, such as "TPM", the key is created there and this store's
      // cache is left unchanged.
      if (!string.IsNullOrEmpty(property) && this.AdditionalStore != null && this.AdditionalStore.Name == property)
      {
        return this.AdditionalStore.CreateKeyPair(algorithm, keyLength, property, parentWindowHandle, out keydata, out errorMessage, keyUsage);
      }
      var valid = CreateKeyPair(algorithm, keyLength, exportPolicy, parentWindowHandle, out keydata, out errorMessage, keyUsage, options);

      // This is the live per-provider dictionary, so the edits below change the cache that GetKeys
      // reads.
      var keysRef = this.GetKeysRef();

      // The base CreateKeyPair leaves keydata null on any failure, so every failed creation
      // returns here.
      if (keydata == null || keydata.Key == null)
        return false;
      var keyName = keydata.Key.KeyName;
      if (keysRef.ContainsKey(keyName))      // can happen if you generate a key and then click cancel to not generate the certificate... then you still have a key in the keystore that cannot be deleted because you click cancel
        keysRef.Remove(keyName);             // simple fix, just remove it

      if (valid)
      {
        // The key's CNG name becomes the cache key, replacing any stale entry of the same name
        // that was removed above.
        keydata.Name = keyName;
        keysRef.Add(keyName, keydata); // fixed problem of no certificate if no generate cert 
      }
      return valid;
    }

    private X509Certificate2 GetCertificate(CngKey cngKey, List<X509Store> stores)
    {
      // Searches the given stores in order and returns the first certificate whose public key info
      // bytes match those of the key.
      byte[] pubkBytes = CSR.PublicKeyInfoBytes(cngKey);

      foreach (var store in stores)
      {
        store.Open(OpenFlags.ReadOnly);
        foreach (X509Certificate2 cert in store.Certificates)
        {
          CngKey cngKey2 = CngHelper.GetPublicKeyCNG(cert, new CngProvider(this.CurrentKSP), Crypto.GetAlgorithmGroup(cert));
          if (cngKey2 == null)
            continue;
          if (cngKey2.Algorithm != cngKey.Algorithm || cngKey2.KeySize != cngKey.KeySize)
            continue;
          byte[] key2 = CSR.PublicKeyInfoBytes(cngKey2);
          if (pubkBytes != null && key2 != null && pubkBytes.Length == key2.Length && pubkBytes.SequenceEqual(key2))
            return cert;
        }
        store.Close();
      }
      return null;
    }

    internal override IEnumerable<CngKeyData> GetKeysList(string customPasswordMessage = null)
    {
      // An empty provider, or a nonzero status when opening it, yields no keys; because this is an
      // iterator, the stores are opened only as the caller enumerates.
      if (string.IsNullOrEmpty(this.CurrentKSP))
        yield break;
      // open software keystore provider
      SafeNCryptProviderHandle provider;
      var providerError = Crypto.NCryptOpenStorageProvider(out provider, this.CurrentKSP, 0);
      if (providerError != 0)
        yield break;

      var stores = new List<X509Store>();
      if (this.Target == ALL)
      {
        // ALL expands to every combination of StoreLocation and StoreName.
        foreach (StoreLocation location in Enum.GetValues(typeof(StoreLocation)).Cast<StoreLocation>())
        {
          foreach (StoreName name in Enum.GetValues(typeof(StoreName)).Cast<StoreName>())
          {
            stores.Add(new X509Store(name, location));
          }
        }
      }
      else
      {
        var targets = this.Target.Split("_".ToCharArray());
        if (targets.Length == 2)
        {
          StoreLocation location = StoreLocation.CurrentUser;
          Enum.TryParse(targets[0], out location);
          stores.Add(new X509Store(targets[1], location));
        }
      }

      foreach (var store in stores)
      {
        store.Open(OpenFlags.ReadOnly); // StoreLocation.CurrentUser is ok! Access is admin!
        foreach (X509Certificate2 cert in store.Certificates)
        {
          CngKey cngKey = null;
          string subType = cert.GetNameInfo(X509NameType.SimpleName, false);
          // Certificates with no simple subject name are skipped.
          if (!string.IsNullOrEmpty(subType))
          {
            try
            {
              cngKey = CngHelper.GetPublicKeyCNG(cert, new CngProvider(this.CurrentKSP), Crypto.GetAlgorithmGroup(cert));
            }
            catch { }
            // When the current provider gives no key, the AdditionalStore provider is tried, but
            // only if it is a different provider; exceptions from either lookup are swallowed and
            // just leave the key null.
            if (cngKey == null && this.AdditionalStore != null && this.AdditionalStore.CurrentKSP != this.CurrentKSP)
            {
              try
              {
                cngKey = CngHelper.GetPublicKeyCNG(cert, new CngProvider(this.AdditionalStore.CurrentKSP), Crypto.GetAlgorithmGroup(cert));
              }
              catch { }
            }
            if (cngKey != null)
            {
              // Retrieve the thumbprint. It's a SHA-1 over the DER encoding of the cert.
              CngKeyData data = new CngKeyData(cngKey, cert, cert.GetCertHashString(), null);
              // Each certificate with a resolved key yields one entry; the base GetKeys then keeps
              // only those entries whose key handle is valid and open.
              yield return data;
            }
          }
        }
        store.Close();
      }
    }
  }
}
