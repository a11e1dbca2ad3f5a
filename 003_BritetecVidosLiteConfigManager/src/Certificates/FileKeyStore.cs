/*
 * Treats one file path, Target, as a key store holding at most one key. The certificate there is
 * loaded, possibly after a password prompt, and its public key is rebuilt in the software storage
 * provider. In signing mode the certificate's private CNG key is used instead; otherwise the
 * certificate is reduced to its public part. SetCertificate writes the certificate with its
 * private key to Target as a password-protected PFX. CreateKeyPair clears the existing keys and
 * registers the new pair under Target. Once a password prompt is cancelled, m_cancelled stops
 * later listings.
 */
using Britetec.VidosLite.ConfigManager.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates {
    public class FileKeyStore : KeyStore {
		private bool m_signing;

        private static List<string> s_keyStoreProviders = null;

        /// <summary>
        /// Only the software provider is offered; the list is built once and shared by every
        /// instance.
        /// </summary>
        public override List<string> KeyStoreProviders
            => s_keyStoreProviders ?? (s_keyStoreProviders = new List<string>() { CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider });

        protected override string DefaultKSP => CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider;

        private static string tr(string text) {
            return Britetec.Translator.Translate("KeyStore", text);
        }

        /// <summary>
        /// Reports online only while Target names an existing file.
        /// </summary>
        public override bool Online {
            get {
                bool result = false;
                if (!string.IsNullOrEmpty(Target)) {
                    try {
                        result = File.Exists(Target);
                    } catch (System.Exception) {
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The base removal runs first; then the file itself is deleted, and errors from the delete
        /// are ignored.
        /// </summary>
        protected override void RemoveKey(CngKeyData data) {
            base.RemoveKey(data);
            DeleteTarget();
        }

        private void DeleteTarget() {
            if (!string.IsNullOrEmpty(Target) && File.Exists(Target)) {
                try {
                    File.Delete(Target);
                } catch (System.Exception) {
                }
            }
        }

        public override bool SetCertificate(CngKeyData keyData, X509Certificate2 x509cert, out string errorMessage, string password = null) {
            errorMessage = string.Empty;

            // For a certificate whose issuer differs from its subject, the key is first attached
            // through Crypto.SetPrivateKey. A self-signed certificate is stored as given.
            if (x509cert.Issuer != x509cert.Subject) {
                Crypto.SetPrivateKey(x509cert, keyData.Key, CurrentKSP);
                keyData.Certificate = x509cert;
            } else {
                keyData.Certificate = x509cert;
            }

            bool success = true;
            try {
                bool isCA          = MicroCA.IsCACertificate(x509cert, keyData.Key);
                string toolTipText = tr("Enter a password for the certificate file.");
                if (isCA) {
                    toolTipText = tr("Enter a password for the CA certificate file.");
                }
                // The prompt repeats until a non-empty password is entered. The CA hint is shown
                // when MicroCA.IsCACertificate reports a CA certificate.
                while (string.IsNullOrEmpty(password)) {
                    PasswordInputDialog dlg = new PasswordInputDialog(string.Empty, string.Empty, toolTipText, true, false, GlobalState.Instance.MainViewConfig);
                    dlg.ShowDialog();
                    password = dlg.Password;
                    dlg.Dispose();
                }

                // The algorithm and group are read before the key is replaced, so the fallback
                // below can create a key of the same algorithm.
                CngAlgorithm algorithm       = keyData.Key.Algorithm;
                CngAlgorithmGroup algorithmG = keyData.Key.AlgorithmGroup;

                // Exported before the key swap, so the PFX holds the certificate with the key
                // attached above.
                byte[] pfxData = keyData.Certificate.Export(X509ContentType.Pfx, password);

                // The key is replaced by the public key built from the certificate; if that fails,
                // a new key of the original algorithm is created.
                try {
                    keyData.Key = CngHelper.GetPublicKeyCNG(keyData.Certificate, new CngProvider(CurrentKSP), algorithmG);
                } catch {
                    keyData.Key = CngKey.Create(algorithm);
                }

                // Overwrites Target. Any exception in this block makes the method return false
                // with the exception's message.
                File.WriteAllBytes(Target, pfxData);

                SendKeyListChanged();
            } catch (Exception ex) {
                errorMessage = ex.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// A null algorithm returns false with an empty message and changes nothing.
        /// </summary>
        public override bool CreateKeyPair(CngAlgorithm algorithm, int keyLength, string property, nint parentWindowHandle, out CngKeyData keydata, out string errorMessage, CngKeyUsages keyUsage = CngKeyUsages.Signing) {
            if (algorithm == null) {
                keydata = null;
                errorMessage = string.Empty;
                return false;
            }

            DeleteAllKeys();
            // All existing keys are deleted first. The key is created with plaintext export
            // allowed so that it can later be written into a PFX.
            bool success = CreateKeyPair(algorithm, keyLength, CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport, parentWindowHandle, out keydata, out errorMessage, keyUsage);
            // Any old entry under Target is removed, and the new pair is added only on success, so
            // at most one entry is named Target.
            Dictionary<string, CngKeyData> keys = GetKeysRef();
            if (keys.ContainsKey(Target))
			{
                keys.Remove(Target);
			}

            if (success) {
                keydata.Name = Target;
                keys.Add(Target, keydata);
            }

            return success;
        }

        internal override IEnumerable<CngKeyData> GetKeysList(string customPasswordMessage = null) {
            // After a cancelled password prompt, the file is not opened again.
            if (m_cancelled) {
                yield break;
            }

            CngKey key = null;
            X509Certificate2 cert = null;
            try {
                // LoadCertificate may ask for a password using the custom message and reports a
                // cancellation into m_cancelled.
                cert = CngHelper.LoadCertificate(Target, out m_cancelled, customPasswordMessage);
                if (cert != null)
				{
                    key = CngHelper.GetPublicKeyCNG(cert, new CngProvider(CurrentKSP), Crypto.GetAlgorithmGroup(cert, false));

                    // Outside signing mode, the private key is opened and disposed, and the
                    // certificate is replaced by its public-only export.
                    if (!m_signing) {
                        if (CngHelper.HasCngKey(cert)) {
                            CngKey cpk = CngHelper.GetCngPrivateKey(cert);
                            cpk.Dispose();
                        }

                        cert = new X509Certificate2(cert.Export(X509ContentType.Cert));
                    } else {
                        // In signing mode the certificate's private key replaces the public key
                        // when one exists.
                        if (CngHelper.HasCngKey(cert)) {
                            key = CngHelper.GetCngPrivateKey(cert);
                        }
                    }
                }
            } catch (System.Exception) {
                // throws exception when opening invalid certs
            }

            if (key != null) {
                yield return new CngKeyData(key, cert, Target);
            }
        }

        /// <summary>
        /// Target and m_signing are set before GetKeys runs; GetKeysList depends on both.
        /// </summary>
        public FileKeyStore(string target, bool signing, string customPasswordMessage = null) {
            m_signing = signing;
            Target = target;
            GetKeys(customPasswordMessage);
        }
    }
}
