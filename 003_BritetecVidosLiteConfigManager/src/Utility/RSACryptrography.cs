/*
 * Stateless RSA helpers: each call builds a fresh provider, imports the given parameters and runs
 * one operation. Public parameters are enough to encrypt, but Decrypt needs the private ones.
 * DoOAEPPadding picks OAEP instead of PKCS#1 v1.5 padding.
 */
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class RSACryptrography
    {
        public static byte[] Encrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.ImportParameters(RSAKeyInfo);
                return RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
            }
            catch (CryptographicException)
            {
                // Any CryptographicException, such as oversized input or a mismatched key, becomes
                // a null result that callers have to check.
                return null;
            }
        }

        public static byte[] Decrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.ImportParameters(RSAKeyInfo);
                return RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
