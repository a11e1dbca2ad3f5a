using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Org.BouncyCastle.Pkcs;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Reads the items of a certificate file for upload to a device: certificates, private keys
    /// and signing requests, from PEM text (several items in one file), a DER certificate or a
    /// PKCS#12 file (password asked). GetAllItemsBase64 gives them back as PEM text.
    /// </summary>
    public class X509Reader
    {
        private const string CertificateItem = "CERTIFICATE";
        private const string PrivateKeyItem = "PRIVATE KEY";
        private const string EncryptedKeyItem = "ENCRYPTED PRIVATE KEY";

        private static readonly Regex s_pemItem = new Regex(@"-----BEGIN ([A-Z0-9 ]+)-----(.*?)-----END \1-----", RegexOptions.Singleline);

        /// <summary> Item type (the PEM label) and its PEM text. </summary>
        private readonly List<KeyValuePair<string, string>> m_items = new List<KeyValuePair<string, string>>();

        public string CertificateLabel { get; private set; } = string.Empty;

        /// <summary> The first certificate of the file. </summary>
        public X509Certificate2 Certificate { get; private set; }

        /// <summary> Password of an encrypted private key, empty when there is none. </summary>
        public string KeyPassword { get; private set; } = string.Empty;

        public bool HasCertificate => Certificate != null;
        public bool HasPrivateKey => m_items.Any(item => item.Key.EndsWith(PrivateKeyItem));
        public bool IsKeyEncrypted => m_items.Any(item => item.Key == EncryptedKeyItem || (item.Key.EndsWith(PrivateKeyItem) && item.Value.Contains("ENCRYPTED")));
        public bool IsSigningRequest => m_items.Any(item => item.Key.EndsWith("CERTIFICATE REQUEST"));

        private static string tr(string text)
        {
            return Translator.Translate("Certificates", text);
        }

        public X509Reader()
        {
        }

        /// <summary> A reader holding one DER encoded certificate. </summary>
        public X509Reader(string label, byte[] certificate)
        {
            CertificateLabel = label;
            AddDer(CertificateItem, certificate);
        }

        /// <summary> Reads the PEM items of a text; private keys only when includePrivateKey is set. </summary>
        public static X509Reader ReadContent(string content, string label, bool includePrivateKey)
        {
            var reader = new X509Reader { CertificateLabel = label };
            reader.ReadPem(content, includePrivateKey);
            return reader;
        }

        /// <summary>
        /// Reads a certificate file; the label is the file name. Returns false when the file holds
        /// no item or a needed password was not given.
        /// </summary>
        public bool ReadFile(string path, bool includePrivateKey)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                CertificateLabel = Path.GetFileNameWithoutExtension(path);
                string text = Encoding.ASCII.GetString(data);
                if (text.Contains("-----BEGIN "))
                {
                    ReadPem(text, includePrivateKey);
                }
                else if (IsPkcs12(path))
                {
                    if (!ReadPkcs12(data, includePrivateKey))
                        return false;
                }
                else
                {
                    AddDer(CertificateItem, data);
                }

                if (IsKeyEncrypted && string.IsNullOrEmpty(KeyPassword))
                {
                    if (!StringInputDialog.AskPassword(string.Format(tr("Password of the private key in '{0}':"), Path.GetFileName(path)), out string password))
                        return false;
                    KeyPassword = password;
                }
                return m_items.Count > 0;
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(ex.Message, tr("Invalid file"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary> All items as PEM text, in file order. </summary>
        public string GetAllItemsBase64()
        {
            return string.Concat(m_items.Select(item => item.Value));
        }

        private static bool IsPkcs12(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            return extension == ".pfx" || extension == ".p12";
        }

        private void ReadPem(string content, bool includePrivateKey)
        {
            foreach (Match match in s_pemItem.Matches(content ?? string.Empty))
            {
                string type = match.Groups[1].Value;
                if (type.EndsWith(PrivateKeyItem) && !includePrivateKey)
                    continue;
                m_items.Add(new KeyValuePair<string, string>(type, match.Value.Replace("\r\n", "\n").Replace("\n", "\r\n") + "\r\n"));
                if (type == CertificateItem && Certificate == null)
                    Certificate = new X509Certificate2(Convert.FromBase64String(match.Groups[2].Value));
            }
        }

        /// <summary> Certificates and the private key of a PKCS#12 file, the key unencrypted. </summary>
        private bool ReadPkcs12(byte[] data, bool includePrivateKey)
        {
            if (!StringInputDialog.AskPassword(tr("Password of the certificate file:"), out string password))
                return false;
            var store = new Pkcs12StoreBuilder().Build();
            using (var stream = new MemoryStream(data))
                store.Load(stream, password.ToCharArray());
            foreach (string alias in store.Aliases)
            {
                if (store.IsKeyEntry(alias))
                {
                    foreach (var entry in store.GetCertificateChain(alias))
                        AddDer(CertificateItem, entry.Certificate.GetEncoded());
                    if (includePrivateKey)
                        AddDer(PrivateKeyItem, PrivateKeyInfoFactory.CreatePrivateKeyInfo(store.GetKey(alias).Key).GetEncoded());
                }
                else if (store.IsCertificateEntry(alias))
                {
                    AddDer(CertificateItem, store.GetCertificate(alias).Certificate.GetEncoded());
                }
            }
            return true;
        }

        private void AddDer(string type, byte[] der)
        {
            var pem = new StringBuilder("-----BEGIN " + type + "-----\r\n");
            string base64 = Convert.ToBase64String(der);
            for (int i = 0; i < base64.Length; i += 64)
                pem.Append(base64, i, Math.Min(64, base64.Length - i)).Append("\r\n");
            pem.Append("-----END " + type + "-----\r\n");
            m_items.Add(new KeyValuePair<string, string>(type, pem.ToString()));
            if (type == CertificateItem && Certificate == null)
                Certificate = new X509Certificate2(der);
        }
    }
}
