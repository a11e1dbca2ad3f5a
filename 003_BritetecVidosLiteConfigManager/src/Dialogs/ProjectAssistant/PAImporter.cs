/*
 * Loads a project file into an XmlDocument, first as plain XML and, if that fails, by decrypting
 * it with the given password and parsing the result. Import reads the bytes, tries TryLoad, then
 * Decrypt, then TryLoad again. Each failure maps to a result code plus a translated message in
 * error, and xml is non-null only on Success.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant
{
    /// <summary>
    /// Reads a Project Assistant project file (*.bpassist). A file is either the project XML
    /// itself, or that XML encrypted with the project password: 16 bytes salt, 16 bytes IV, then
    /// AES-256-CBC with the key derived from the password by PBKDF2 (HMAC-SHA1, 10000 rounds).
    /// </summary>
    public class PAImporter
    {
        public enum PAImportResult
        {
            None,
            Success,
            DecryptionError,
            FileError,
            FormatError
        }

        private const int SaltLength = 16;
        private const int Iterations = 10000;

        private static string tr(string text)
        {
            return Translator.Translate("ProjectAssistantImport", text);
        }

        public PAImportResult Import(string file, string password, out XmlDocument xml, out string error)
        {
            xml = null;
            error = null;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(file);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return PAImportResult.FileError;
            }

            // Plain files succeed here without using the password.
            if (TryLoad(data, out xml))
                return PAImportResult.Success;

            byte[] plain;
            try
            {
                // A null password is treated as empty, so key derivation still runs.
                plain = Decrypt(data, password ?? string.Empty);
            }
            catch (CryptographicException)
            {
                // A wrong password usually surfaces as a padding error when the final block is
                // decrypted.
                error = tr("Invalid password");
                return PAImportResult.DecryptionError;
            }
            // Null means the length cannot be salt, IV and whole blocks, so the file is neither
            // XML nor encrypted data.
            if (plain == null)
            {
                error = tr("Invalid file format");
                return PAImportResult.FormatError;
            }
            if (TryLoad(plain, out xml))
                return PAImportResult.Success;
            // Under a wrong password the padding can still come out valid by chance; the output
            // then is not XML and is reported as a password error as well.
            error = tr("Invalid password");
            return PAImportResult.DecryptionError;
        }

        private static bool TryLoad(byte[] data, out XmlDocument xml)
        {
            xml = new XmlDocument();
            try
            {
                using (var stream = new MemoryStream(data))
                    xml.Load(stream);
                // Success needs a root element; on XmlException the out value is reset to null.
                return xml.DocumentElement != null;
            }
            catch (XmlException)
            {
                xml = null;
                return false;
            }
        }

        private static byte[] Decrypt(byte[] data, string password)
        {
            using (var aes = Aes.Create())
            {
                // AES has a 128-bit block, so this is 16. An 80-byte file gives cipherLength 80 -
                // 16 - 16 = 48, three whole blocks; a 40-byte file leaves 8 bytes and is rejected.
                int ivLength = aes.BlockSize / 8;
                int cipherLength = data.Length - SaltLength - ivLength;
                if (cipherLength <= 0 || cipherLength % ivLength != 0)
                    return null;
                var salt = new byte[SaltLength];
                var iv = new byte[ivLength];
                Array.Copy(data, 0, salt, 0, SaltLength);
                Array.Copy(data, SaltLength, iv, 0, ivLength);
                // The same password and salt always give the same 32-byte key, which selects
                // AES-256.
                using (var key = new Rfc2898DeriveBytes(password, salt, Iterations))
                    aes.Key = key.GetBytes(32);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, SaltLength + ivLength, cipherLength);
            }
        }
    }
}
