/*
 * Reads a PKCS#12 file with BouncyCastle and turns each alias into a KeyPair record. Each record
 * holds the alias as UTF-8 bytes, the DER-encoded certificate and the private key as DER-encoded
 * PKCS#8 PrivateKeyInfo. The password is kept as a SecureString and is handed to the store only
 * inside SecureStringTools.Use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security;
using Britetec.VidosLite.ConfigManager.Certificates;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    // Alias - id
    // Public Key - in ASN1 format with Object ID
    // Private Key - in ASN1 format
    public class KeyPair
    {
        /// <summary>
        /// Holds the entry alias as UTF-8 bytes; Certificate and Key stay null when the entry has
        /// no matching part.
        /// </summary>
        public byte[] ID = null;
        public byte[] Certificate = null;
        public byte[] Key = null;

        public KeyPair(byte[] id)
        {
            this.ID = id;
        }
    }

    public class Pkcs12Parser : IDisposable
    {
        SecureString m_password = null;
        /// <summary>
        /// Dispose only drops this object's reference to the password; the SecureString itself
        /// stays with whoever supplied it.
        /// </summary>
        public void Dispose()
        {
            m_password = null;
        }

        string m_file = string.Empty;
        public Pkcs12Parser(string filePath, SecureString password)
        {
            m_file = filePath;
            m_password = password;
        }

        public List<KeyPair> Parse()
        {
            var ret = new List<KeyPair>();

            Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.Use(m_password, pass =>
            {
                var builder = new Pkcs12StoreBuilder();
                var store = builder.Build();

                using (var file = new FileStream(m_file, FileMode.Open, FileAccess.Read))
                    store.Load(file, pass.ToArray());

                // Aliases with neither a certificate nor a key are left out of the result, so the
                // list can be shorter than the store's alias count.
                foreach (string alias in store.Aliases)
                {
                    var pair = new KeyPair(Encoding.UTF8.GetBytes(alias));

                    var cert = store.GetCertificate(alias);
                    if (cert != null)
                        pair.Certificate = cert.Certificate.GetEncoded();

                    var key = store.GetKey(alias);
                    if (key != null)
                    {
                        // The key is converted to a PKCS#8 PrivateKeyInfo before DER encoding,
                        // which gives one format regardless of key type.
                        var info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(key.Key);
                        pair.Key = (info as Asn1Encodable).GetDerEncoded();
                    }

                    if (pair.Certificate != null || pair.Key != null)
                        ret.Add(pair);
                }
            });

            return ret;
        }
    }
}
