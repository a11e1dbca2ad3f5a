/*
 * Presents the keys on the card in one smart card reader as a key store. The constructor first
 * queries the card over PC/SC: it connects, reads the ATR, looks up the registered card name and
 * its provider names into ValueList, and records any failure in Error. It then lists the keys. Key
 * listing opens the current key storage provider scoped to the reader and returns each container
 * together with the certificate held in its card certificate property. New keys are created
 * without export rights. A table keyed by ATR limits key sizes and adjusts algorithms and usages
 * for one card type.
 */
using PCSC;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Certificates {
    public class SmartCardStore : KeyStore {
        /// <summary>
        /// Provider-type values used as ValueList keys and passed to SCardGetCardTypeProviderName.
        /// CSP, DefaultKSP and DLL each read one of them.
        /// </summary>
        private const uint ProviderCsp = 2u;
        private const uint ProviderKsp = 3u;
        private const uint ProviderCardModule = 0x80000001u;

		/// <summary>
		/// All three types start empty. ReadCardInfo stores each returned name, or an empty string
		/// when a lookup fails.
		/// </summary>
		private Dictionary<uint, string> ValueList = new Dictionary<uint, string> { { ProviderCsp, string.Empty }, { ProviderKsp, string.Empty }, { ProviderCardModule, string.Empty } };
        /// <summary>
        /// Holds the message of the step at which ReadCardInfo stopped; it stays empty after a
        /// complete read.
        /// </summary>
        private string Error = string.Empty;
        private string ATR = string.Empty;
        /// <summary>
        /// Set from SCardListCards and may stay null when that call fails or throws.
        /// </summary>
        private string Name = string.Empty;

        /// <summary>
        /// Card info is read first, so ATR and ValueList are filled when GetKeys runs. A failure is
        /// only recorded in Error, and key listing still follows.
        /// </summary>
        public SmartCardStore(string readerName, string atr)
		{
            Target = readerName;
            Error = string.Empty;
            ReadCardInfo(readerName, atr);
            GetKeys();
        }

        private static List<string> s_keyStoreProviders = null;

        /// <summary>
        /// Built once on first use from all storage providers whose name contains "Key", minus the
        /// software provider, and shared by every reader.
        /// </summary>
        public override List<string> KeyStoreProviders
        {
            get
            {
                if (s_keyStoreProviders == null)
                {
                    s_keyStoreProviders = CngHelper.StorageProviders.Where(p => p.Contains("Key") && p != CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider).ToList();
                }

                return s_keyStoreProviders;
            }
        }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("KeyStore", text);
        }

        /// <summary>
        /// Translated once when the nested class is first used. ConnectionError formats the status
        /// code in hexadecimal.
        /// </summary>
        private class ErrorMessages
        {
            public static string ReaderNotFound = tr("Smart Card reader not found.");
            public static string CardNotFound = tr("Smart Card not present.");
            public static string UnsupportedCard = tr("Unsupported Smart card found");
            public static string ConnectionError = tr("Connection to Smart Card reader could not be established. Error code: {0:X}");
        }

        public string CardName
        {
            get
            {
                return Name;
            }
        }

        private string CSP {
            get {
                string csp = string.Empty;
                ValueList.TryGetValue(ProviderCsp, out csp);
                return csp;
            }
        }

        public string CardATR
        {
            get
            {
                return ATR;
            }
        }

        /// <summary>
        /// Uses the card's registered provider name, or the platform smart card provider when the
        /// card reports none.
        /// </summary>
        protected override string DefaultKSP
        {
            get {
                string dfCSP = string.Empty;
                ValueList.TryGetValue(ProviderKsp, out dfCSP);

                if (string.IsNullOrEmpty(dfCSP))
                {
                    dfCSP = CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider;
                }

                return dfCSP;
            }
        }

        private string DLL {
            get
            {
                string dll = string.Empty;
                ValueList.TryGetValue(ProviderCardModule, out dll);            
                return dll;
            }
        }

        /// <summary>
        /// Online state comes from Store.Instance, looked up by reader name.
        /// </summary>
        public override bool Online {
            get {
                return Store.Instance.IsReaderOnline(Target);
            }
        }
        /// <summary>
        /// Joins uppercase hex byte pairs with hyphens, so {0x01, 0xAB} gives "01-AB"; null gives
        /// an empty string. The ATR tables below are keyed in this format.
        /// </summary>
        public static string GetATR(byte[] bytes) {
            return System.BitConverter.ToString(bytes ?? new byte[] { });
        }

        /// <summary>
        /// Builds the reader-scoped container prefix, so "Reader A" becomes \\.\Reader A\; a null
        /// or empty name gives null.
        /// </summary>
        public static string GetContextFromReader(string readerName) {
            if (string.IsNullOrEmpty(readerName)) {
                return null;
            }

            return @"\\.\" + readerName + @"\";
        }

        /// <summary>
        /// Each failed step sets Error and returns early; the using blocks release the reader and
        /// the context on every path.
        /// </summary>
        private void ReadCardInfo(string readerName, string atr) {
            using (var context = ContextFactory.Instance.Establish(SCardScope.User)) {
                // A reader that is not among the context's current readers stops the read before
                // any connection is tried.
                if (!context.GetReaders().Contains(readerName)) {
                    Error = ErrorMessages.ReaderNotFound;
                    return;
                }

                using (var reader = new SCardReader(context)) {
                    SmartCartInfo info = new SmartCartInfo();
                    info.Reader = readerName;

                    // Connects in shared mode, accepting either T0 or T1. The read counts as
                    // connected only when the status is success and the reader reports a
                    // connection.
                    var sc = reader.Connect(readerName, SCardShareMode.Shared, SCardProtocol.T0 | SCardProtocol.T1);
                    bool connected = sc == SCardError.Success && reader.IsConnected;

                    // Two specific status codes get their own messages before the generic check;
                    // any other failure reports its code through ConnectionError.
                    if ((int)sc == unchecked((int)0x80100069)) {
                        Error = ErrorMessages.CardNotFound;
                        return;
                    }

                    if ((int)sc == unchecked((int)0x8010001C)) {
                        Error = ErrorMessages.UnsupportedCard;
                        return;
                    }

                    if (!connected) {
                        Error = string.Format(ErrorMessages.ConnectionError, sc);
                        return;
                    }

                    // GetAttrib assigns its out argument, so the allocated buffer is replaced by
                    // the bytes it returns.
                    byte[] atrbytes = new byte[256];
                    reader.GetAttrib(SCardAttribute.AtrString, out atrbytes);
                    // The card's own ATR wins when the given value is empty or differs, so ATR
                    // matches the inserted card from here on.
                    if (string.IsNullOrEmpty(atr) || GetATR(atrbytes) != atr) {
                        atr = GetATR(atrbytes);
                    }
                    
                    ATR = atr;

                    string names = null;
                    int bufferLen = -1;
                    // Starts as a failure code, so an exception thrown by the first call ends as
                    // CardNotFound below.
                    var retval = unchecked((SCardError)(int)0x8010001F);

                    try {
                        retval = (SCardError)Crypto.SCardListCards(System.IntPtr.Zero, atrbytes, System.IntPtr.Zero, 0, ref names, ref bufferLen);
                        if (retval == SCardError.Success) {
                            // Second call of a two-call pattern: a space-filled string of the
                            // length reported by the first call receives the card names.
                            names = new string(' ', bufferLen);
                            bufferLen = -1;
                            Crypto.SCardListCards(System.IntPtr.Zero, atrbytes, System.IntPtr.Zero, 0, ref names, ref bufferLen);
                        }
                    } catch (System.Exception) {
                        // seem to throw exception on some OSes
                    }

                    // Assigned before the check below, so Name can be null or blank even when the
                    // read stops there.
                    Name = names;

                    if (retval != SCardError.Success || bufferLen <= 0) {
                        Error = ErrorMessages.CardNotFound;
                        return;
                    }

                    if (!string.IsNullOrEmpty(names)) {
                        try {
                            // The keys are copied into a list first, so ValueList is written
                            // inside the loop without enumerating the dictionary that is being
                            // changed.
                            foreach (uint where in new List<uint>(ValueList.Keys)) {
                                bufferLen = 0;
                                string valueName = null;
                                // A zero result means the first call succeeded, and the name is
                                // then fetched into a buffer of the reported length; any other
                                // result stores an empty string.
                                int result = Crypto.SCardGetCardTypeProviderName(System.IntPtr.Zero, names, where, ref valueName, ref bufferLen);

                                if (result == 0) {
                                    valueName = new string(' ', bufferLen);
                                    bufferLen = -1;
                                    Crypto.SCardGetCardTypeProviderName(System.IntPtr.Zero, names, where, ref valueName, ref bufferLen);
                                } else {
                                    valueName = string.Empty;
                                }

                                ValueList[where] = valueName;
                            }
                        } catch (System.Exception) {
                            // seem to throw exception on some OSes
                        }

                        // Without a CSP name the card is treated as unsupported, even if a KSP or
                        // module name was found.
                        if (string.IsNullOrEmpty(CSP)) {
                            Error = ErrorMessages.UnsupportedCard;
                            return;
                        }
                    } else {
                        Error = ErrorMessages.UnsupportedCard;
                        return;
                    }

                    // Reached only after a complete read; the card is left as it is.
                    if (reader.IsConnected) {
                        reader.Disconnect(SCardReaderDisposition.Leave);
                    }
                }
            }
        }

        /// <summary>
        /// Removes supported key sizes above the limits for this card's ATR. TryGetValue sets the
        /// out value to 0 when the ATR is not in a table, overwriting -1, and 0 means no limit. For
        /// example, with limits of 2048 RSA and 256 EC, RSA 3072 and EC 384 are removed while RSA
        /// 2048 stays. Entries are collected first and removed afterwards, because the list cannot
        /// change during the foreach.
        /// </summary>
        protected override void FilterKeys(ref List<SupportedKeyInfo> supportedKeys)
        {
            int maxRSA = -1;
            int maxEC = -1;
            s_maxRSA.TryGetValue(ATR, out maxRSA);
            s_maxEC.TryGetValue(ATR, out maxEC);

            List<SupportedKeyInfo> remove = new List<SupportedKeyInfo>();

            foreach (SupportedKeyInfo info in supportedKeys)
            {
                if (maxRSA != 0 && info.algorithm.StartsWith("RSA") && info.bits > maxRSA)
                {
                    remove.Add(info);
                }

                if (maxEC != 0 && info.algorithm.StartsWith("EC") && info.bits > maxEC)
                {
                    remove.Add(info);
                }
            }

            foreach (SupportedKeyInfo info in remove)
            {
                supportedKeys.Remove(info);
            }
        }

        static List<uint> s_cspProviaders = new List<uint>() {
            1u,
            16u
        };

        /// <summary>
        /// Maximum key sizes in bits, keyed by ATR strings in GetATR format; used only by
        /// FilterKeys.
        /// </summary>
        static Dictionary<string, int> s_maxRSA = new Dictionary<string, int>()
        {
            //IDPrime 940
            { "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00", 2048 }
        };

        static Dictionary<string, int> s_maxEC = new Dictionary<string, int>()
        {
            //IDPrime 940
            { "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00", 256 }
        };

        /// <summary>
        /// Only adjusts algorithm and usages when the base accepts the key and ATR matches the
        /// table card; the returned flag is the base result. With the platform smart card provider,
        /// an ECDSA name becomes ECDH with Signing usage, so "ECDSA_P256" turns into "ECDH_P256".
        /// </summary>
        protected override bool IsKeySupported(ref CngAlgorithm algorithm, ref CngKeyUsages usages, int bits)
        {
            bool supported = base.IsKeySupported(ref algorithm, ref usages, bits);

            if (supported && ATR == "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00")
            {
                if (CurrentKSP == CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider && algorithm.Algorithm.StartsWith("ECDSA"))
                {
                    //Force ECDH key generation on IDPrime 940 when using Gemalto Minidriver
                    algorithm = new CngAlgorithm(algorithm.Algorithm.Replace("ECDSA", "ECDH"));
                    usages = CngKeyUsages.Signing;
                }
                // With a provider whose name contains either of the two vendor strings, ECDSA keys
                // get Signing usage and ECDH keys get Decryption usage.
                if (CurrentKSP.Contains("Gemalto") || CurrentKSP.Contains("SafeNet"))
                {
                    if (algorithm.Algorithm.StartsWith("ECDSA"))
                    {
                        usages = CngKeyUsages.Signing;
                    }
                    if (algorithm.Algorithm.StartsWith("ECDH"))
                    {
                        usages = CngKeyUsages.Decryption;
                    }
                }
            }
            return supported;
        }

        public override bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, string property, nint parentWindowHandle, out CngKeyData keydata, out string errorMessage, CngKeyUsages keyUsage = CngKeyUsages.Signing) {
            if (algorithm == null) {
                keydata = null;
                errorMessage = string.Empty;
                return false;
            }

            // No export policy is set, so the private key cannot leave the card.
            bool success = CreateKeyPair(algorithm, keyLength, CngExportPolicies.None, parentWindowHandle, out keydata, out errorMessage, keyUsage);

            if (success) {
                Dictionary<string, CngKeyData> keys = GetKeysRef();
                // For a persisted key, Name ignores this assignment and returns the container
                // name, so the entry is keyed by that name. Add throws if that name is already
                // listed.
                keydata.Name = Target;
                keys.Add(keydata.Name, keydata);
                SendKeyListChanged();
            }

            return success;
        }

        /// <summary>
        /// Stores the DER certificate bytes as a persisted card certificate property of the key.
        /// keyData.Certificate is set before the write and keeps the new certificate even when the
        /// write fails, which returns a translated error.
        /// </summary>
        public override bool SetCertificate(CngKeyData keyData, X509Certificate2 x509cert, out string errorMessage, string password = null) {
            errorMessage = string.Empty;

            keyData.Certificate = x509cert;

            bool success = true;

            byte[] data = x509cert.Export(X509ContentType.Cert);
            
            var result = Crypto.NCryptSetProperty((Microsoft.Win32.SafeHandles.SafeNCryptHandle)keyData.Key.Handle, CngProperties.SmartCardKeyCertificate, data, data.Length, CngPropertyOptions.Persist);
        
            if (result != Crypto.ErrorCode.Success) {
                success = false;
                errorMessage = tr("Error saving certificate");
            }

            return success;
        }

        /// <summary>
        /// Yields nothing without a current provider. The provider handle, scoped to the reader, is
        /// released by the using block when enumeration ends or is abandoned. Keys that fail to
        /// open are skipped. A key with no certificate property, or whose certificate fails to
        /// parse, is still yielded with a null certificate.
        /// </summary>
        internal override IEnumerable<CngKeyData> GetKeysList(string customPasswordMessage = null) {
            if (string.IsNullOrEmpty(CurrentKSP))
			{
                yield break;
			}

            using (var csp = new CngHelper.CngProv(CurrentKSP, CngHelper.GetReaderAsByteArray(Target))) {
                foreach (string rsaCngKeyName in GetKeyNames(csp.safeHandle, GetContextFromReader(Target))) {
                    CngKey key = null;
                    X509Certificate2 cert = null;
                    try {
                        key = CngKey.Open(rsaCngKeyName, new CngProvider(CurrentKSP));
                        if (key.HasProperty(CngProperties.SmartCardKeyCertificate, CngPropertyOptions.None)) {
                            CngProperty certProp = key.GetProperty(CngProperties.SmartCardKeyCertificate, CngPropertyOptions.None);
                            byte[] data = certProp.GetValue();
                            if (data != null) {
                                cert = new X509Certificate2(data);
                            }
                        }
                    } catch (System.Exception) {
                        // throws exception when opening invalid certs
                    }

                    if (key != null) {
                        yield return new CngKeyData(key, cert);
                    }
                }
            }
        }
    }
}
