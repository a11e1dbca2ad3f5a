using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Xml;

namespace Britetec.SystemData
{
    /// <summary>
    /// Reads the encrypted part of an XDAT file (see SystemDataFileClient.writeAes): the IV and
    /// the AES data that follow the 8-byte header. ReadXml is handed to the password request,
    /// so it can be tried again with another password.
    /// </summary>
    internal class Reader
    {
        private readonly XmlDocument m_document;
        private readonly string m_path;
        private readonly byte[] m_iv;
        private readonly byte[] m_data;
        private readonly bool m_storePassword;

        public Reader(XmlDocument document, string path, BinaryReader reader, bool storePassword)
        {
            m_document = document;
            m_path = path;
            m_storePassword = storePassword;
            m_iv = reader.ReadBytes(16);
            m_data = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        /// <summary>
        /// Decrypts with the password and loads the document. False, with the document left
        /// empty, when the password does not fit.
        /// </summary>
        public bool ReadXml(SecureString password)
        {
            byte[] key = SystemDataFileClient.GetKey(password);
            try
            {
                using (var aes = new AesManaged())
                using (var decryptor = aes.CreateDecryptor(key, m_iv))
                using (var ms = new MemoryStream(m_data))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    m_document.Load(sr);
                }
            }
            catch (CryptographicException)
            {
                m_document.RemoveAll();
                return false;
            }
            catch (XmlException)
            {
                m_document.RemoveAll();
                return false;
            }
            finally
            {
                System.Array.Clear(key, 0, key.Length);
            }

            if (m_storePassword && password.Length > 0)
                SystemDataFileClient.Password = password.Copy();
            return true;
        }
    }
}
