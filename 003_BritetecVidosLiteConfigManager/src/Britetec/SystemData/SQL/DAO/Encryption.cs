using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Britetec.SystemData.SQL.DAO
{
    /// <summary>
    /// Encrypts the secret columns of the SQL database (device URLs) with AES; the text is stored
    /// as Base64 of the IV followed by the encrypted bytes.
    /// </summary>
    public class Encryption
    {
        private readonly byte[] m_key;

        public Encryption(byte[] key)
        {
            m_key = key;
        }

        /// <summary>
        /// fixedIV uses a zero IV, so equal texts give equal values (for comparisons in SQL).
        /// </summary>
        public string EncryptToBase64(string text, Encoding encoding, bool fixedIV)
        {
            using (var aes = new AesManaged())
            {
                if (fixedIV)
                    aes.IV = new byte[aes.BlockSize / 8];
                using (var encryptor = aes.CreateEncryptor(m_key, aes.IV))
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] data = encoding.GetBytes(text ?? string.Empty);
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string Decrypt(string base64, Encoding encoding, bool fixedIV)
        {
            if (string.IsNullOrEmpty(base64))
                return string.Empty;

            byte[] data = Convert.FromBase64String(base64);
            using (var aes = new AesManaged())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                using (var decryptor = aes.CreateDecryptor(m_key, iv))
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return encoding.GetString(plain);
                }
            }
        }
    }
}
