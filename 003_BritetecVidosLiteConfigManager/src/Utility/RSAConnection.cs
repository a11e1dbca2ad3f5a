/*
 * Sets up one side of an RSA exchange. The constructor generates a local key pair, and PublicKey
 * exports its public half as XML for the peer. SetRemoteRSACryptoServiceProvider loads the peer's
 * public key from the XML the peer sent. Encrypt encrypts UTF-16 text for the peer, and Decrypt
 * uses the local private key to recover text the peer encrypted.
 */
using System.Text;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class RSAConnection
    {
        private RSACryptoServiceProvider m_locakRSACryptoServiceProvider;
        private RSACryptoServiceProvider m_remoteRSACryptoServiceProvider;

        //must be public in ordrer to transfer the key
        public string PublicKey
        {
            get
            {
                return m_locakRSACryptoServiceProvider.ToXmlString(false);
            }
        }

        private UnicodeEncoding m_byteConverter = new UnicodeEncoding();

        public RSAConnection(int keySize)
        {
            m_locakRSACryptoServiceProvider = new RSACryptoServiceProvider(keySize);
        }

        public void SetRemoteRSACryptoServiceProvider(string xml)
        {
            m_remoteRSACryptoServiceProvider = new RSACryptoServiceProvider();
            m_remoteRSACryptoServiceProvider.FromXmlString(xml);
        }

        /// <summary>
        /// SetRemoteRSACryptoServiceProvider must run first, since the remote provider is null
        /// until then. With PKCS#1 v1.5 padding, input is capped at the remote key's byte size
        /// minus 11. A 1024-bit key allows 117 bytes, which is 58 UTF-16 characters.
        /// </summary>
        public byte[] Encrypt(string text)
        {
            byte[] dataToEncrypt = m_byteConverter.GetBytes(text);

            byte[] encryptedData =
                RSACryptrography.Encrypt(dataToEncrypt,
                    m_remoteRSACryptoServiceProvider.ExportParameters(false),
                    false);

            return encryptedData;
        }

        public string Decrypt(byte[] dataToDecrypt)
        {
            byte[] decryptedData =
                RSACryptrography.Decrypt(dataToDecrypt,
                    m_locakRSACryptoServiceProvider.ExportParameters(true),
                    false);

            return m_byteConverter.GetString(decryptedData);
        }
    }
}
