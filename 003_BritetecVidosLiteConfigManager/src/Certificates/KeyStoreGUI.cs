/*
 * Provides static helpers for a key store UI: they build X.500 subject names from dialog fields,
 * create key pairs in a chosen key store, and have certificate requests signed by the MicroCA
 * certificate named in the application settings. Signing enters through SignCSR. It either signs
 * with a supplied CngKeyData or calls GetCACertAndSingCSR. That method opens the shared Store,
 * finds the CA key through GetMicroCaCngKeyData, which polls and asks the user to insert the
 * medium, signs, and then closes the store. GenerateAndSignKeyPair shows the subject dialog, reads
 * its fields, creates the key, builds a CSR, gets it signed and stores the certificate with the
 * key. Subject values live in a static cache between calls, and WaitCursor moves cursor changes
 * onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Dialogs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class KeyStoreGUI
    {
        /// <summary>
        /// Names of dynamic layout controls, looked up through IControlManager.GetSlave.
        /// </summary>
        public const string TableSubject = "TableSubject";
        public const string SubjectCreate = "SubjectCreate";
        public const string SubjectCancel = "SubjectCancel";
        public const string Subject_CN = "Subject_CN";

        /// <summary>
        /// Subject field control names, in the order their attributes appear in the distinguished
        /// name. Every entry starts with the eight-character prefix "Subject_", which
        /// GetSubjectName strips to get the attribute label.
        /// </summary>
        public static List<string> subjectKeys = new List<string>
                            { Subject_CN , "Subject_O", "Subject_OU",
                              "Subject_L", "Subject_S", "Subject_C"};

        public static string Error = tr("Error");

        /// <summary>
        /// Holds the last confirmed subject fields plus KeyType and KeyPinCache, keyed by control
        /// name. CacheData fills it after the dialog is accepted, and SetFromCache writes it back
        /// before the next dialog. Being static, it is shared by all callers until ClearCache runs.
        /// </summary>
        private static Dictionary<string, string> s_cache = new Dictionary<string, string>();
        private static string tr(string text)
        {
            return Translator.Translate("KeyStore", text);
        }

        /// <summary>
        /// Prompt templates are translated once, when the class initialises. {0} receives a DNS
        /// name, key name or common name, and {1} receives a file path.
        /// </summary>
        private static string s_insertSmartCardNoCa =
                tr("Insert a smart card without CA certificate for {0}.");
        private static string s_insertSmartCardWithKey =
                tr("Insert a smart card with private key for {0}.");
        private static string s_insertSmartCard =
                tr("Insert a smart card with CA certificate for {0}.");
        private static string s_insertRemovableDevice =
                tr("Insert a removable device with CA certificate for {0}.\r\n Path to certificate file: {1}");

        /// <summary>
        /// Joins the non-empty subject fields into a comma-separated DN in subjectKeys order. For
        /// example, CN "Cam 1" and OU "Sales, East" give "CN=Cam 1,OU=Sales  East". Commas inside
        /// values become spaces because the comma is the separator and no escaping is done.
        /// </summary>
        private static string GetSubjectName(IControlManager cm)
        {            
            var sb = new System.Text.StringBuilder();            
            foreach (var key in subjectKeys)
            {                
                var element = cm.GetSlave(key).ValueString;
                if (!string.IsNullOrEmpty(element))
                {                    
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }
                    // Drops the "Subject_" prefix, so "Subject_OU" becomes "OU".
                    sb.Append(key.Substring(8));
                    sb.Append('=');
                    sb.Append(element.Replace(',', ' '));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Accepts either bare base64 or PEM-armoured text. For PEM, it starts at the first
        /// non-whitespace character after the header line and stops just before the first '-' of
        /// the footer. Line breaks left in the body are tolerated by Convert.FromBase64String.
        /// Returns null when no '-' follows the body.
        /// </summary>
        public static byte[] FromBase64(string text)
        {
            if (text.StartsWith("--"))
            {
                var i = text.IndexOf('\n');
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                    i++;

                var end = text.LastIndexOf('=');
                // end lands on the character before the footer dashes, usually the trailing
                // newline, so the substring covers the whole base64 body.
                end = text.IndexOf('-', i) - 1;
                if (end < 0)
                    return null;
                text = text.Substring(i, end - i + 1);
            }
            return Convert.FromBase64String(text);
        }

        /// <summary>
        /// Sign CSR with key from application configuration.
        /// </summary>
        /// <param name="error">error message.</param>
        /// <param name="pem">PEM encoded CSR.</param>
        /// <param name="alternateName">subject alternate name.</param>
        /// <param name="keyData">CngKeyData of CA certificate.</param>
        /// <returns>Signed certificate.</returns>
        public static byte[] SignCSR(out string error, string pem, string alternateName = null, CngKeyData keyData = null)
        {
            error = null;
            byte[] certificate = null;
            try
            {
                // Invalid base64 throws inside FromBase64. That exception, and any other from the
                // signing path, is caught below and reported through error instead of propagating.
                certificate = SignCSR(FromBase64(pem), alternateName, keyData, out error);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return certificate;
        }

        /// <summary>
        /// Searches every key in every store for an entry whose certificate matches the configured
        /// MicroCA certificate by both subject and hash, and which also holds a private key. The
        /// first match wins. Requires MicroCA.CertificateInfo.Certificate to be non-null.
        /// </summary>
        private static bool ContainsCACertificate(IEnumerable<KeyStore> keyStores, out CngKeyData resultKeyData)
        {
            resultKeyData = null;

            foreach (var keyStore in keyStores)
            {
                Dictionary<string, CngKeyData> keyDataPairs = keyStore.GetKeys();
                foreach (var item in keyDataPairs)
                {
                    if (item.Value.Certificate != null &&
                        item.Value.Key != null &&
                        MicroCA.CertificateInfo.Certificate.Subject == item.Value.Certificate.Subject &&
                        MicroCA.CertificateInfo.Certificate.GetCertHash().SequenceEqual(item.Value.Certificate.GetCertHash()))
                    {
                        resultKeyData = item.Value;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the other overload, this does not require a private key. It only reports whether
        /// the CA certificate is present, which WaitForCardWithoutCA uses to reject a card carrying
        /// the CA.
        /// </summary>
        private static bool ContainsCACertificate(IEnumerable<KeyStore> keyStores, out X509Certificate2 cert, out CngKey key)
        {
            cert = null;
            key = null;

            foreach (var keyStore in keyStores)
            {
                Dictionary<string, CngKeyData> keyDataPairs = keyStore.GetKeys();
                foreach (var item in keyDataPairs)
                {
                    if (item.Value.Certificate != null &&
                        MicroCA.CertificateInfo.Certificate.Subject == item.Value.Certificate.Subject &&
                        MicroCA.CertificateInfo.Certificate.GetCertHash().SequenceEqual(item.Value.Certificate.GetCertHash()))
                    {
                        cert = item.Value.Certificate;
                        key = item.Value.Key;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sign CSR with CA from application configuration.
        /// </summary>
        public static byte[] SignCSR(byte[] csr, string alternateName, CngKeyData keyData, out string errorMEssage)
        {
            errorMEssage = null;

            if (MicroCA.CertificateInfo.Certificate == null)
            {
                errorMEssage = tr("MicroCA not configured!");
                return null;
            }

            if (keyData != null)
            {
                return SingCSR(out errorMEssage, keyData, csr, alternateName,
                      DateTime.UtcNow, DateTime.UtcNow.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity));
            }

            return GetCACertAndSingCSR(out errorMEssage, csr, alternateName,
                                       DateTime.UtcNow, DateTime.UtcNow.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity));
        }

        /// <summary>
        /// Creates a CA or self-signed certificate for the subject fields of cm and returns null on
        /// failure. Both the empty-common-name case and any exception are reported in a message box
        /// posted to the UI thread, not thrown to the caller.
        /// </summary>
        public async static Task<X509Certificate2> CreateSelfSignedCertificate(IControlManager cm,
                                                      KeyStore targetKeyStore,
                                                      string keyID,
                                                      DateTime from, DateTime to,
                                                      string password,
                                                      bool isCA = false,
                                                      CngKeyUsages cngKeyUsage = CngKeyUsages.Signing)
        {
            X509Certificate2 certificate = null;

            if (string.IsNullOrEmpty(cm.GetSlave(Subject_CN).ValueString))
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    TopMostMessageBox.Show(tr("The Common Name must be non-empty."), tr("Error"),
                                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
                return certificate;
            }

            var name = new X500DistinguishedName(GetSubjectName(cm));
            string message = string.Empty;

            WaitCursor = true;
            try
            {
                CngAlgorithm cngAlgorithm = null;
                int keySize = 0;
                string selectedAlgorithmName = string.Empty;
                targetKeyStore.TryGetCngAlgorithm(keyID, out cngAlgorithm,
                              out keySize, out selectedAlgorithmName);

                // If the selected algorithm name matches the additional store's name, the key is
                // created in that store instead of the given one.
                if (targetKeyStore.AdditionalStore?.Name == selectedAlgorithmName)
                {
                    targetKeyStore = targetKeyStore.AdditionalStore;
                }

                if (cngAlgorithm == null)
                {
                    throw new Exception(tr("Unsupported algorithm specified."));
                }

                IntPtr hwndParent = GlobalState.Instance.MainWindow.Handle;

                // isCA chooses between CA and plain self-signed creation. Both calls receive the
                // main window handle as the parent window.
                var task = isCA ? Crypto.CreateCACertificate(name, targetKeyStore, cngAlgorithm,
                                           keySize, selectedAlgorithmName, from, to, password, cngKeyUsage, hwndParent)
                                : Crypto.CreateSelfSignedCertificate(name, targetKeyStore, cngAlgorithm,
                                           keySize, selectedAlgorithmName, from, to, password, cngKeyUsage, hwndParent);

                certificate = await task;
                // Unwraps an AggregateException to its first inner exception, so the message box
                // shows the underlying message.
                if (task.IsFaulted && task.Exception != null)
                {
                    throw task.Exception.Flatten().InnerException ?? task.Exception;
                }
            }
            catch (Exception ex)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    TopMostMessageBox.Show(ex.Message, tr("Error"),
                                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
            }
            finally
            {
                WaitCursor = false;
            }

            return certificate;
        }

        /// <summary>
        /// Maps the configured CA location to a store path; LocalMachineSoftKeyStore is queried as
        /// SoftKeyStore with the machine path. An unknown mode, or no configured CA, returns null
        /// with cancelled left false. Otherwise it polls the stores until the CA certificate with
        /// its key is found or the user cancels.
        /// </summary>
        public static CngKeyData GetMicroCaCngKeyData(Store store, out bool cancelled)
        {
            cancelled = false;
            if (MicroCA.CertificateInfo == null || MicroCA.CertificateInfo.Certificate == null)
            {
                return null;
            }
            // The CA's DNS name is used only to fill the insert-medium prompts.
            var storeName = MicroCA.CertificateInfo.Certificate.GetNameInfo(X509NameType.DnsName, false);            

            Store.KeyLocation storeType = KeyStoreCM.AppConfigInfo.ModeAppConfig;

            string sorePath = string.Empty;
            if (storeType == Store.KeyLocation.File)
            {
                sorePath = KeyStoreCM.AppConfigInfo.PfxPath;
            }
            else if (storeType == Store.KeyLocation.SmartCard)
            {
                sorePath = KeyStoreCM.AppConfigInfo.Reader;
            }
            else if (storeType == Store.KeyLocation.SoftKeyStore)
            {
                sorePath = SoftwareKeyStore.CurrentUser;
            }
            else if (storeType == Store.KeyLocation.LocalMachineSoftKeyStore)
            {
                storeType = Store.KeyLocation.SoftKeyStore;
                sorePath = SoftwareKeyStore.LocalMachine;
            }
            else
            {
                return null;
            }

            CngKeyData keyData = null;
            WaitCursor = true;
            try
            {
                var storeList = store.GetStores(storeType, sorePath, true);

                // If any store was cancelled while being opened, the method reports cancellation
                // without prompting.
                if (!storeList.Any(x => x.m_cancelled))
                {
                    bool firstPrompt = true;
                    string message = storeType == Store.KeyLocation.SmartCard ?
                                                   string.Format(s_insertSmartCard, storeName) :
                                                   string.Format(s_insertRemovableDevice, storeName, sorePath);
                    // Smart cards get five silent re-reads before each prompt, while other
                    // locations prompt at once. Until the first prompt each wait is 2000 ms, so 10
                    // s pass before it appears. After a Retry the five waits are 500 ms each, 2.5
                    // s in total.
                    int count = storeType == Store.KeyLocation.SmartCard ? 5 : 0;

                    // A list made only of DummyKeyStore entries gets one extra re-read after 2 s
                    // before the search loop starts.
                    if (storeList.All(x => x is DummyKeyStore))
                    {
                        Task.Delay(2000).Wait();
                        storeList = store.GetStores(storeType, sorePath, true);
                    }

                    // The loop has no upper bound; it ends only when a matching certificate with a
                    // private key is found or the user cancels.
                    while (!ContainsCACertificate(storeList, out keyData))
                    {
                        WaitCursor = true;
                        if (count-- > 0)
                        {
                            Task.Delay(firstPrompt ? 2000 : 500).Wait();
                            storeList = store.GetStores(storeType, sorePath, true);
                        }
                        else
                        {
                            storeList = store.GetStores(storeType, sorePath, true);
                            WaitCursor = false;

                            if (storeList.Any(x => x.m_cancelled))
                            {
                                cancelled = true;
                                return keyData;
                            }
                            // The first prompt offers OK/Cancel and later ones Retry/Cancel. The
                            // call blocks the calling thread until the user answers.
                            var r = TopMostMessageBox.Show(message, "Information",
                                                           firstPrompt ? MessageBoxButtons.OKCancel : MessageBoxButtons.RetryCancel,
                                                           MessageBoxIcon.Information);

                            firstPrompt = false;
                            if (r == DialogResult.Cancel)
                            {
                                cancelled = true;
                                return keyData;
                            }
                            // Re-arms the silent polling, so each Retry gives a smart card five
                            // more reads before the next prompt.
                            count = storeType == Store.KeyLocation.SmartCard ? 5 : 0;
                        }
                    }
                }
                else
                {
                    cancelled = true;
                }
            }
            finally
            {
                WaitCursor = false;
            }
            return keyData;
        }

        /// <summary>
        /// Signs with an already located CA key using SHA-256. Incomplete keyData returns null
        /// without an error message. Exceptions from Crypto.SignCSR become errorMessage.
        /// </summary>
        private static byte[] SingCSR(out string errorMessage, CngKeyData keyData, byte[] csr, string alternateName,
                                     DateTime validFrom, DateTime validUntil, string configKey = null,
                                     X509ExtensionCollection collection = null)
        {
            byte[] certificate = null;
            errorMessage = null;

            WaitCursor = true;
            try
            {
                if (keyData == null || keyData.Key == null || keyData.Certificate == null)
                {
                    return null;
                }
                certificate = Crypto.SignCSR(csr, keyData.Certificate, CngAlgorithm.Sha256,
                                    validFrom, validUntil, alternateName,
                                    keyData.Key, configKey, collection);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                WaitCursor = false;
            }
            return certificate;
        }

        /// <summary>
        /// Opens Store.Instance here and closes it in the finally block, so every exit, including
        /// the early return, releases it. If the user cancels the CA prompt, it returns null with
        /// error still null. Callers use that null error to tell a cancel from a failure.
        /// </summary>
        public static byte[] GetCACertAndSingCSR(out string error, byte[] csr, string alternateName,
                                     DateTime validFrom, DateTime validUntil, string configKey = null,
                                     X509ExtensionCollection collection = null)
        {
            error = null;
            byte[] certificate = null;

            Store store = Store.Instance;
            store.Open();

            try
            {
                bool cancelled = false;
                CngKeyData keyData = GetMicroCaCngKeyData(store, out cancelled);

                if (!cancelled)
                {
                    if (keyData == null || keyData.Certificate == null || keyData.Key == null)
                    {
                        error = tr("MicroCA not configured");
                        return certificate;
                    }

                    WaitCursor = true;

                    // if removable device ksey.Key == null - PFX key is located on the same device as CA certificate.
                    CngKey key = keyData.Key;
                    if (KeyStoreCM.AppConfigInfo.ModeAppConfig == Store.KeyLocation.File)
                    {
                        key = null;
                    }

                    certificate = Crypto.SignCSR(csr, keyData.Certificate, CngAlgorithm.Sha256,
                                      validFrom, validUntil, alternateName,
                                      key, configKey, collection);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                store.Close(false);
                WaitCursor = false;
            }

            return certificate;
        }

        /// <summary>
        /// Empties the subject cache, so the next dialog opened with setFromCache keeps the
        /// controls' current values.
        /// </summary>
        public static void ClearCache()
        {
            s_cache.Clear();
        }

        /// <summary>
        /// Clears the cache before refilling it; Dictionary.Add would throw on keys left from an
        /// earlier call. Empty or null values are stored too, and SetFromCache skips them.
        /// </summary>
        private static void CacheData(IControlManager cm)
        {
            s_cache.Clear();

            foreach (var key in subjectKeys)
            {
                s_cache.Add(key, cm.GetSlave(key).ValueString);
            }
            s_cache.Add("KeyType", cm.GetSlave("KeyType").ValueString);
            s_cache.Add("KeyPinCache", cm.GetSlave("KeyPinCache").ValueString);
        }

        /// <summary>
        /// Restores only non-empty cached values, so an empty cached field never wipes a value
        /// already in a control.
        /// </summary>
        private static void SetFromCache(IControlManager cm)
        {
            foreach (var item in s_cache)
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    cm.GetSlave(item.Key).ValueString = item.Value;
                }
            }
        }

        /// <summary>
        /// Re-reads the smart card store at target until the card is suitable, or the user cancels,
        /// in which case it returns null. With keyName the card must hold that key. Without keyName
        /// the card must not hold the CA certificate. It lets the user swap cards when the CA and
        /// the target share one reader.
        /// </summary>
        private static KeyStore WaitForCardWithoutCA(string target, string keyName = null, string commonNameForKeyName = null)
        {
            X509Certificate2 cert = null;
            CngKey key = null;

            Store store = Store.Instance;
            store.Open();

            KeyStore smartCardStore = null;
            bool validStore = false;

            store.Open();
            string message = string.Empty;

            // With no key name the prompt shows the CA's DNS name. Otherwise it shows the common
            // name when one is given, falling back to the key name.
            if (string.IsNullOrEmpty(keyName))
            {
                message = string.Format(s_insertSmartCardNoCa, MicroCA.CertificateInfo.Certificate.GetNameInfo(X509NameType.DnsName, false));
            }
            else if (string.IsNullOrEmpty(commonNameForKeyName))
            {
                message = string.Format(s_insertSmartCardWithKey, keyName);
            }
            else
            {
                message = string.Format(s_insertSmartCardWithKey, commonNameForKeyName);
            }

            // Repeats while the card is invalid or offline. A valid card that is offline is
            // re-read at once, without a prompt.
            do
            {
                smartCardStore = store.GetStore(Store.KeyLocation.SmartCard, target, true);
                validStore = false;

                if (!string.IsNullOrEmpty(keyName))
                {
                    validStore = smartCardStore.GetKeys().Keys.Contains(keyName);
                }
                else if (!ContainsCACertificate(new List<KeyStore>() { smartCardStore }, out cert, out key))
                {
                    validStore = true;
                }

                if (!validStore)
                {
                    var r = TopMostMessageBox.Show(message, "Information",
                                                   MessageBoxButtons.RetryCancel,
                                                   MessageBoxIcon.Information);

                    if (r == DialogResult.Cancel)
                    {
                        break;
                    }
                }
            } while (!smartCardStore.Online || !validStore);

            // The store is closed on both the success and the cancel path before returning.
            store.Close(false);
            if (validStore)
            {
                return smartCardStore;
            }
            return null;
        }

        /// <summary>
        /// Uses the picker's date when the control is a date/time picker. A null or other control
        /// yields the current UTC time.
        /// </summary>
        private static DateTime GetValidFrom(IDynControl ctrl)
        {
            if (ctrl is IDynDateTimePicker)
            {
                return (ctrl as IDynDateTimePicker).Value;
            }
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Without a date/time picker, the end date is now plus SignatureValidity days.
        /// </summary>
        private static DateTime GetValidUntil(IDynControl ctrl)
        {
            if (ctrl is IDynDateTimePicker)
            {
                return (ctrl as IDynDateTimePicker).Value;
            }
            return DateTime.UtcNow.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity);
        }

        /// <summary>
        /// Shows an error box only when creation failed and a message was set. Cancelled dialogs
        /// and prompts leave the message empty, so they return false silently.
        /// </summary>
        public static bool GenerateAndSignKeyPair(IControlManager cm, KeyStore targetKeyStore, Action<string> creationStarted = null)
        {
            string message = string.Empty;
            var r = GenerateAndSignKeyPair(cm, targetKeyStore, out message, creationStarted) != null;

            if (!r && !string.IsNullOrEmpty(message))
            {
                TopMostMessageBox.Show(message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return r;
        }

        /// <summary>
        /// Switches the current cursor, the main window cursor and Application.UseWaitCursor
        /// together. These are UI calls, so callers off the UI thread should go through WaitCursor.
        /// </summary>
        public static void SetWait(bool wait)
        {
            if (wait)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (GlobalState.Instance.MainWindow != null)
                {
                    GlobalState.Instance.MainWindow.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                }
                Application.UseWaitCursor = true;
            }
            else
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                if (GlobalState.Instance.MainWindow != null)
                {
                    GlobalState.Instance.MainWindow.Cursor = System.Windows.Forms.Cursors.Default;
                }
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Write-only switch. Off the UI thread the change is posted with BeginInvoke, so it may
        /// take effect after the setter returns, but in posting order.
        /// </summary>
        public static bool WaitCursor
        {
            set
            {
                if (DeviceManager.SynchronizingObject != null && DeviceManager.SynchronizingObject.InvokeRequired)
                {
                    DeviceManager.SynchronizingObject.BeginInvoke(
                        new Action(() =>
                        {
                            SetWait(value);
                        }));
                }
                else
                {
                    SetWait(value);
                }
            }
        }

        /// <summary>
        /// Shows the subject dialog, creates a key pair in targetKeyStore, has its CSR signed by
        /// the MicroCA and stores the certificate with the key. Returns the key data, or null with
        /// message explaining why. A null message after cancelling a dialog or prompt means nothing
        /// is shown.
        /// </summary>
        public static CngKeyData GenerateAndSignKeyPair(IControlManager cm, KeyStore targetKeyStore,
                                                        out string message,
                                                        Action<string> creationStarted = null,
                                                        bool setFromCache = true)
        {
            message = null;

            bool skipCAKeyStorePrompt = false;
            Store.KeyLocation type = KeyStoreCM.AppConfigInfo.ModeAppConfig;
            string oldPath = string.Empty;
            if (type == Store.KeyLocation.File)
            {
                oldPath = KeyStoreCM.AppConfigInfo.PfxPath;
            }
            else if (type == Store.KeyLocation.SmartCard)
            {
                oldPath = KeyStoreCM.AppConfigInfo.Reader;
            }

            // The target may not be the CA's own PFX path. If the CA is on a smart card in the
            // same reader, the flow continues and later asks the user to swap cards.
            if (oldPath == targetKeyStore.Target)
            {
                if (type == Store.KeyLocation.SmartCard)
                {
                    skipCAKeyStorePrompt = true;
                }
                else
                {
                    message = tr("Target key store must be different than Certificate Authority key store.");
                    return null;
                }
            }

            IDynControl subject = cm.GetSlave(TableSubject);

            if (setFromCache)
            {
                SetFromCache(cm);
            }

            IDynControl commonName = cm.GetSlave(Subject_CN);
            IDynControl create = cm.GetSlave(SubjectCreate);
            IDynControl cancel = cm.GetSlave(SubjectCancel);

            // Raised when the store list changes while the dialog is open, for example when a card
            // is removed. It marks the cancel control as changed on the UI thread.
            Action action = new Action(() =>
            {

                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    if (cancel != null)
                    {
                        cancel.IsValueChanged = true;
                    }
                }));
            });

            Store.Instance.storeListChanged -= action;
            Store.Instance.storeListChanged += action;

            if (subject != null && subject.Control != null)
            {
                // The subject table is detached from its current parent so the dialog can host it.
                // The tab page it belonged to is passed along.
                var tabPage = (subject.Info.IDynParentControl as FormsDynTabPage)?.TabPage;
                if (subject.Control.Parent != null)
                {
                    subject.Control.Parent.Controls.Remove(subject.Control);
                }

                List<IDynControl> controls = new List<IDynControl>();
                foreach (var key in subjectKeys)
                {
                    controls.Add(cm.GetSlave(key));
                }

                bool allValid = controls.All(c => c.IsValidData());

                // Create starts disabled unless every subject field is valid and the common name
                // is set. The handler below re-checks on each change and also requires a password
                // for a FileKeyStore.
                create.AlwaysDisabled = !allValid || string.IsNullOrEmpty(commonName.ValueString);

                var valChanged = new DynLayoutDefs.ValueChangedDelegate((t) =>
                {
                    allValid = controls.All(c => c.IsValidData());
                    bool passwordValid = true;

                    if (targetKeyStore is FileKeyStore)
                    {
                        passwordValid = !string.IsNullOrEmpty(cm.GetSlave("Password").ValueString);
                    }
                    create.AlwaysDisabled = !allValid || string.IsNullOrEmpty(commonName.ValueString)
                                                      || !passwordValid;
                });

                controls.ForEach((c) =>
                {
                    c.valueChanged -= valChanged;
                    c.valueChanged += valChanged;
                });

                var dialogResult = EditMultipleValuesDialog.CreateGenericAutoSizeDialog(tr("Generate and sign key pair"),
                                                                         subject.Control,
                                                                         cm.GetSlave(SubjectCreate),
                                                                         cm.GetSlave(SubjectCancel), tabPage);


                // Handlers are detached after the dialog closes, so the controls stop calling into
                // this call's closure.
                controls.ForEach((c) =>
                {
                    c.valueChanged -= valChanged;
                });

                Store.Instance.storeListChanged -= action;
                if (dialogResult != DialogResult.OK)
                {
                    return null;
                }
            }

            // Caching after the dialog is confirmed lets the next call pre-fill the same values.
            CacheData(cm);

            string sCN = cm.GetSlave(Subject_CN).ValueString;

            if (string.IsNullOrEmpty(sCN))
            {
                message = tr("The Common Name must be non-empty.");
                return null;
            }

            DateTime validFrom = GetValidFrom(cm.GetSlave("ValidFrom"));
            DateTime validUntil = GetValidUntil(cm.GetSlave("ValidUntil"));
            // Extensions holds pipe-separated OIDs, each becoming one non-critical enhanced key
            // usage. For example, "1.3.6.1.5.5.7.3.1|1.3.6.1.5.5.7.3.2" gives two. An empty value
            // splits into one empty entry, which is skipped, leaving the collection empty.
            string[] extended = cm.GetSlave("Extensions").ValueString.Split("|".ToCharArray());

            var keyId = cm.GetSlave("KeyType").ValueString;

            var password = cm.GetSlave("Password").ValueString;

            X509ExtensionCollection collection = new X509ExtensionCollection();
                        

            if (extended.Length > 0)
            {
                OidCollection col = new OidCollection();
                foreach (string ext in extended)
                {
                    if (!string.IsNullOrEmpty(ext))
                    {
                        col.Add(new Oid(ext));
                    }
                }

                if (col.Count > 0)
                {
                     collection.Add(new X509EnhancedKeyUsageExtension(col, false));
                }
            }

            string creationMessage = string.Empty;
            string subjectString = GetSubjectName(cm);

            CngAlgorithm cngAlgorithm = null;
            int keySize = 0;
            string selectedAlgorithmName = string.Empty;

            // Shared-reader case: the user must insert a card without the CA. If none is supplied,
            // only expert mode may continue, and then the key is created on the current target.
            if (skipCAKeyStorePrompt)
            {
                KeyStore sc = WaitForCardWithoutCA(oldPath, null, null);
                if (sc == null)
                {
                    if (Settings.Settings.ExpertMode)
                    {
                        var res = TopMostMessageBox.Show("Expert only! Use same card?", "Question",
                                          MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (res != DialogResult.Yes)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    targetKeyStore = sc;
                }
            }

            targetKeyStore.TryGetCngAlgorithm(keyId, out cngAlgorithm,
                                      out keySize, out selectedAlgorithmName);

            if (cngAlgorithm == null)
            {
                message = tr("Unsupported algorithm specified.");
                return null;
            }

            var sKeyUsage = CngKeyUsages.Signing;
            var tokenType = targetKeyStore as SmartCardStore;
            var shaFunction = CngAlgorithm.Sha256;

            // For the card whose ATR equals this value, with an RSA algorithm, a true KeyPinCache
            // value makes the key use Decryption instead of Signing.
            if(tokenType != null &&
                tokenType.CardATR == "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00" &&
                cngAlgorithm.Algorithm.StartsWith("RSA"))
            {
                bool pinRequred = false;
                if (bool.TryParse(cm.GetSlave("KeyPinCache").ValueString, out pinRequred) && pinRequred)
                {
                    sKeyUsage = CngKeyUsages.Decryption;
                }
            }

            // creationStarted receives the common name before the possibly slow key creation.
            if (creationStarted != null)
            {
                creationStarted(sCN);
            }
            WaitCursor = true;

            // The main window handle is passed as the parent window. On failure, creationMessage
            // becomes the returned message.
            bool r = targetKeyStore.CreateKeyPair(cngAlgorithm,
                                                  keySize, selectedAlgorithmName,
                                                  GlobalState.Instance.MainWindow.Handle,
                                                  out CngKeyData keyData, out creationMessage, sKeyUsage);
            WaitCursor = false;

            if (r)
            {
                byte[] certData = null;
                byte[] cert = null;

                // The key name is kept so the key can be found again after the user swaps cards.
                string keyName = keyData.Key.KeyName;

                try
                {
                    // The CSR uses the subject string and SHA-256. It is signed with the common
                    // name as configKey, the usage extensions and an empty alternate name.
                    cert = CSR.GetCSR(keyData.Key, subjectString, shaFunction);
                    if (cert != null && cert.Length > 0)
                    {
                        certData = GetCACertAndSingCSR(out message, cert, string.Empty,
                                                       validFrom, validUntil, sCN, collection);
                        // If the CA prompt was cancelled, certData is null but message is empty.
                        // That case falls through to the "Error signing certificate" branch below.
                        if (certData == null && !string.IsNullOrEmpty(message))
                        {
                            WaitCursor = false;
                            return null;
                        }
                    }
                    else
                    {
                        message = tr("Error creating certificate sign request");
                        WaitCursor = false;
                        return null;
                    }

                    if (certData != null && certData.Length > 0)
                    {
                        try
                        {
                            var certificate = new X509Certificate2(certData);
                            // The signed certificate is added to CacheKeyStore before it is
                            // written to the target store.
                            CacheKeyStore.AddToCache(certificate);

                            // In the shared-reader case the CA card is still inserted. The user
                            // must reinsert the card holding keyName, and keyData is reloaded from
                            // that card.
                            if (skipCAKeyStorePrompt)
                            {
                                string cachedCommonName = string.Empty;
                                s_cache.TryGetValue(Subject_CN, out cachedCommonName);

                                KeyStore sc = WaitForCardWithoutCA(oldPath, keyName, cachedCommonName);
                                if (sc != null)
                                {
                                    targetKeyStore = sc;
                                    var keys = targetKeyStore.GetKeys();
                                    if (keys.ContainsKey(keyName))
                                    {
                                        keyData = keys[keyName];
                                    }
                                }
                            }

                            WaitCursor = true;
                            // Attaches the certificate to the generated key. The password is
                            // passed through for stores that protect the result with one.
                            bool result = targetKeyStore.SetCertificate(keyData,
                                                                      certificate,
                                                                      out creationMessage, password);
                            WaitCursor = false;
                            if (!result)
                            {
                                message = creationMessage;
                                WaitCursor = false;
                                return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            WaitCursor = false;
                            return null;
                        }
                    }
                    else
                    {
                        message = tr("Error signing certificate");
                        WaitCursor = false;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // Only exceptions reaching this outer handler delete the generated key. The
                    // early returns above leave the key in the store.
                    Crypto.NCryptDeleteKey(keyData.Key.Handle, 0);
                    message = ex.Message;
                    return null;
                }
                // Returns the key data, which may have been reloaded from the reinserted card.
                return keyData;
            }
            else
            {
                message = creationMessage;
                return null;
            }
        }
    }
}
