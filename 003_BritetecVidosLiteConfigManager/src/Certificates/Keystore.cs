/*
 * Provides the common base for key stores: it caches CNG key data per key storage provider, maps
 * algorithm IDs to supported key types, and creates, lists and deletes keys. Subclasses supply the
 * providers, the default provider and how keys are listed and bound to certificates. GetKeys fills
 * the per-provider cache once from GetKeysList and merges in the keys of AdditionalStore. Key
 * removal updates that cache and raises keyListChanged with the store's location and Target.
 * m_keysByKeyStoreProvider also serves as the lock that guards the key cache, including during
 * background deletions.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
  public abstract class KeyStore : IDisposable
  {
    protected Store.KeyLocation m_keyLocation = Store.KeyLocation.Unknown;
    /// <summary>
    /// Maps provider name to key name to key data; GetKeys and GetKeysRef treat any existing entry
    /// as already loaded.
    /// </summary>
    protected Dictionary<string, Dictionary<string, CngKeyData>> m_keysByKeyStoreProvider = new Dictionary<string, Dictionary<string, CngKeyData>>();
    /// <summary>
    /// Per-provider cache of supported key types, filled by GetSupportedKeys.
    /// </summary>
    protected Dictionary<string, List<SupportedKeyInfo>> m_supportedKeysByKeyStoreProvider = new Dictionary<string, List<SupportedKeyInfo>>();
    public string Target = string.Empty;

    /// <summary>
    /// Secondary store whose keys GetKeys merges in after this store's own keys.
    /// </summary>
    public KeyStore AdditionalStore;

    private string m_ksp;
    internal bool m_cancelled;

    private static string tr(string text)
    {
      return Britetec.Translator.Translate("KeyStore", text);
    }

    public event Action<Store.KeyLocation, string> keyListChanged;

    public abstract bool SetCertificate(CngKeyData keyData, X509Certificate2 x509cert, out string errorMessage, string password = null);

    public string CurrentKSP
    {
      get
      {
        // Falls back to DefaultKSP when no provider was set, and to an empty string when
        // DefaultKSP is null or empty, so the getter never returns null.
        if (string.IsNullOrEmpty(this.m_ksp))
        {
          if (string.IsNullOrEmpty(this.DefaultKSP))
            return string.Empty;
          return this.DefaultKSP;
        }
        else
          return this.m_ksp;
      }
      set
      {
        m_ksp = value;
      }
    }

    public abstract List<string> KeyStoreProviders { get; }

    public virtual string Name { get { return string.Empty; } }

    protected abstract string DefaultKSP { get; }

    public abstract bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, string keyProperty, IntPtr parentWindowHandle, out CngKeyData key, out string errorMessage, CngKeyUsages keyUsage = CngKeyUsages.Signing);

    public bool TryGetCngAlgorithm(string algID, out CngAlgorithm alg, out int bits, out string property)
    {
      alg = null;
      bits = 0;
      property = string.Empty;

      // Trace: "RSA_2048_TPM" splits into three parts, which gives property "TPM" and an ID built
      // by FormatKey from "RSA" and "2048". An ID starting with "ec" needs four parts: the first
      // two are joined with an underscore before FormatKey, and the last part becomes the
      // property. Any other part count leaves the ID unchanged.
      var sp = algID.Split("_".ToCharArray());
      if (sp[0].ToLower().StartsWith("ec"))
      {
        if (sp.Length == 4)
        {
          property = sp.Last();
          algID = SupportedKeyInfo.FormatKey(string.Format("{0}_{1}", sp[0], sp[1]), sp[2]);
        }
      }
      else if (sp.Length == 3)
      {
        property = sp[2];
        algID = SupportedKeyInfo.FormatKey(sp[0], sp[1]);
      }
      // The property is still returned when no supported key matches and the result is false.
      foreach (var ski in GetSupportedKeys())
      {
        if (ski.ID == algID)
        {
          alg = new CngAlgorithm(ski.algorithm);
          bits = ski.bits;
          return true;
        }
      }
      return false;
    }

    public void DeleteKey(string name)
    {
      // Runs on a thread-pool task that is not awaited, so the method returns before the key is
      // gone; keyListChanged is raised on that task's thread after the lock is released.
      var task = Task.Run(() =>
      {
        lock (m_keysByKeyStoreProvider)
        {
          foreach (var entry in m_keysByKeyStoreProvider)
          {
            CngKeyData value = null;
            // Every provider's cache is searched, so a name present under several providers is
            // removed from each of them.
            if (entry.Value.TryGetValue(name, out value))
            {
              RemoveKey(value);
              entry.Value.Remove(name);
            }
          }
        }
        this.SendKeyListChanged();
      });
    }

    protected void SendKeyListChanged()
    {
      if (this.keyListChanged != null)
        this.keyListChanged(m_keyLocation, this.Target);
    }

    public abstract bool Online { get; }

    /// <summary>
    /// Matches only on algorithm name and bit length against GetSupportedKeys.
    /// </summary>
    protected virtual bool IsKeySupported(ref CngAlgorithm algorithm, ref CngKeyUsages usages, int bits)
    {
      foreach (var supportedKey in this.GetSupportedKeys())
      {
        if (supportedKey.algorithm == algorithm.Algorithm)
        {
          if (supportedKey.bits == bits)
            return true;
        }
      }
      return false;
    }

    internal abstract IEnumerable<CngKeyData> GetKeysList(string customPasswordMessage = null);

    protected virtual void RemoveKey(CngKeyData data)
    {
      // Only keys with a valid, open handle are deleted; any other key is left alone without an
      // error.
      if (data.Key != null && data.Key.Handle != null && ! data.Key.Handle.IsInvalid && ! data.Key.Handle.IsClosed)
      {
        try
        {
          CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.DEBUG, "RemoveKey Crypto.NCryptDeleteKey KeyStore" + data.Name);
          KeyStoreGUI.WaitCursor = true;
          // The persisted key is deleted before the object is disposed; any exception is swallowed
          // after the wait cursor is reset.
          Crypto.NCryptDeleteKey(data.Key.Handle, 0);
          data.Key.Dispose();
          KeyStoreGUI.WaitCursor = false;
        }
        catch (Exception)
        {
          KeyStoreGUI.WaitCursor = false;
        }
      }
    }

    protected void DeleteAllKeys()
    {
      // Like DeleteKey, this runs unawaited on a thread-pool task; it removes every cached key of
      // every provider and then notifies once.
      var task = Task.Run(() =>
      {
        lock (m_keysByKeyStoreProvider)
        {
          foreach (var entry in m_keysByKeyStoreProvider)
          {
            foreach (var info in entry.Value)
              this.RemoveKey(info.Value);
            entry.Value.Clear();
          }
        }
        this.SendKeyListChanged();
      });
    }

    protected IEnumerable<string> GetKeyNames(SafeNCryptProviderHandle provider, string context = null)
    {
      if (provider == null || provider.IsInvalid || provider.IsClosed)
        yield break;

      var ptr = IntPtr.Zero;
      IntPtr name;
      // NCryptEnumKeys returns zero while keys remain and keeps its enumeration state in ptr; the
      // first field of the name buffer points to the key name as a UTF-16 string.
      while (Crypto.NCryptEnumKeys(provider, context, out name, ref ptr, 0) == 0)
      {
        string value = Marshal.PtrToStringUni(Marshal.ReadIntPtr(name, 0));
        yield return value;
      }
      // The enumeration state is released only once the caller has enumerated to the end.
      if (ptr != IntPtr.Zero)
        Crypto.NCryptFreeBuffer(ptr);
    }

    protected bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, CngExportPolicies policy, IntPtr parentWindowHandle, out CngKeyData keyData, out string errorMessage, CngKeyUsages keyUsage, CngKeyCreationOptions opts = CngKeyCreationOptions.None)
    {
      errorMessage = null;
      keyData = null;
      if (!this.IsKeySupported(ref algorithm, ref keyUsage, keyLength))
      {
        errorMessage = tr("Key type not supported");
        return false;
      }

      CngKeyCreationParameters param = new CngKeyCreationParameters();
      param.ExportPolicy = policy;
      param.Provider = new CngProvider(CurrentKSP);
      param.KeyUsage = keyUsage;
      param.KeyCreationOptions = opts;

      // The length property holds the key size as the four bytes of an int in machine byte order,
      // e.g. 2048 for a 2048-bit key.
      param.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(keyLength), CngPropertyOptions.None));
      param.ParentWindowHandle = parentWindowHandle;

      var cngProperties = new List<CngProperty>();

      // A smart card store that creates a non-exportable key names its reader from Target, when
      // CngHelper can map it.
      if (policy == CngExportPolicies.None && this is SmartCardStore)
      {
        var selectedReaderIndex = CngHelper.GetReaderAsByteArray(this.Target);
        if (selectedReaderIndex != null)
        {
          CngProperty smartCardReaderProperty = new CngProperty("SmartCardReader", selectedReaderIndex, CngPropertyOptions.None);
          cngProperties.Add(smartCardReaderProperty);
        }
      }

      try
      {
        //create key
        CngKey key = Crypto.Create(algorithm, Guid.NewGuid().ToString(), param, cngProperties);        
        // Crypto.Create is given a fresh GUID string on each call, and the resulting key data
        // records CurrentKSP as its provider.
        keyData = new CngKeyData(key, null, null, CurrentKSP);
      }
      catch (Exception ex)
      {
        errorMessage = ex.Message;
        return false;
      }
      return true;
    }

    public Dictionary<string, CngKeyData> GetKeys(string customPasswordMessage = null)
    {
      bool valid = false;
      Dictionary<string, CngKeyData> keys = new Dictionary<string, CngKeyData>();
      Dictionary<string, CngKeyData> keysInKsp = null;

      if (CurrentKSP == null)
        return keys;

      lock (this.m_keysByKeyStoreProvider)
      {
        // For an already cached provider this returns a copy of its cache plus the AdditionalStore
        // keys, without calling GetKeysList again.
        if (this.m_keysByKeyStoreProvider.TryGetValue(CurrentKSP, out keysInKsp))
        {
          foreach (var ke in keysInKsp)
            keys.Add(ke.Key, ke.Value);
          if (this.AdditionalStore != null)
          {
            foreach (var ke in this.AdditionalStore.GetKeys())
              if (!keys.ContainsKey(ke.Key))
                keys.Add(ke.Key, ke.Value);
          }
          return keys;
        }
        keysInKsp = new Dictionary<string, CngKeyData>();
        this.m_keysByKeyStoreProvider.Add(CurrentKSP, keysInKsp);

        // securitycards, tpm
        var removableKeys = new List<CngKeyData>();
        // On the first load, keys that are missing or whose handle is invalid or closed are
        // skipped; a repeated name replaces the earlier entry, and only a newly added name sets
        // valid.
        foreach (var key in this.GetKeysList(customPasswordMessage).ToList())
        {
          if (key.Key != null && ! key.Key.Handle.IsInvalid && ! key.Key.Handle.IsClosed)
          {
            removableKeys.Add(key);
            if (keysInKsp.ContainsKey(key.Name))
              keysInKsp[key.Name] = key; //replace
            else
            {
              keysInKsp.Add(key.Name, key);
              valid = true;
            }
          }
        }
        foreach (var ke in keysInKsp)
          keys.Add(ke.Key, ke.Value);

        // This store's own keys win over AdditionalStore keys that have the same name.
        if (this.AdditionalStore != null)
        {
          foreach (var ke in this.AdditionalStore.GetKeys())
            if (!keys.ContainsKey(ke.Key))
              keys.Add(ke.Key, ke.Value);
        }
      }

      // Fires after the lock is released, and only when the first load added at least one key.
      if (valid)
        this.SendKeyListChanged();

      return keys;
    }

    protected Dictionary<string, CngKeyData> GetKeysRef()
    {
      Dictionary<string, CngKeyData> keysInKsp = null;

      lock (this.m_keysByKeyStoreProvider)
      {
        // Creates an empty entry when none exists; GetKeys then treats that entry as loaded and
        // never fills it from GetKeysList.
        if (!this.m_keysByKeyStoreProvider.TryGetValue(CurrentKSP, out keysInKsp))
        {
          keysInKsp = new Dictionary<string, CngKeyData>();
          this.m_keysByKeyStoreProvider.Add(CurrentKSP, keysInKsp);
        }
      }
      return keysInKsp;
    }

    public List<SupportedKeyInfo> GetSupportedKeys()
    {
      string curKeyStoreProvider = CurrentKSP;
      List<SupportedKeyInfo> supportedKeysForProvider = new List<SupportedKeyInfo>();

      // A store that is not Online and whose provider is not the software one gets an empty list,
      // and that list is not cached.
      if ((curKeyStoreProvider != CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider) && (!Online))
        return supportedKeysForProvider;      // check to make sure the provider is up and running

      if (!string.IsNullOrEmpty(curKeyStoreProvider) &&
          (!m_supportedKeysByKeyStoreProvider.TryGetValue(curKeyStoreProvider, out supportedKeysForProvider)))
      {
        // Supported keys are loaded once per provider, passed through the FilterKeys hook and
        // cached; an empty provider name gets an uncached empty list.
        supportedKeysForProvider = SupportedKeyInfo.GetSupportedKeys(curKeyStoreProvider, Target);
        FilterKeys(ref supportedKeysForProvider);
        m_supportedKeysByKeyStoreProvider.Add(curKeyStoreProvider, supportedKeysForProvider);
      }
      return supportedKeysForProvider;
    }

    protected virtual void FilterKeys(ref  List<SupportedKeyInfo> supportedKeys)
    {
    }

    public void Dispose()
    {
      // Disposes every cached key data object and then empties the key cache.
      lock (this.m_keysByKeyStoreProvider)
      {
        foreach (var entry in m_keysByKeyStoreProvider)
        {
          foreach (var info in entry.Value.Values)
            info.Dispose();
          entry.Value.Clear();
        }
        this.m_keysByKeyStoreProvider.Clear();
      }
    }
  }
}
