/*
 * Gathers static helpers for the configuration tool's cryptographic needs: display text for TLS
 * protocol versions and cipher-suite code points, SHA-family and MD5 digests rendered through
 * ConvertArray, salt and random-string generation, Windows DPAPI protection of strings, byte-array
 * comparison and Base64 conversion. Each hashing method creates its own algorithm object per call,
 * and the cipher-suite table is only read once static initialization has filled it, so no method
 * depends on another having run first.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class Cryptography
    {
        /// <summary>
        /// Routes user-visible words through Translator under the "Cryptography" context, so "None"
        /// and "Unknown" may come back localized while version numbers and suite names are returned
        /// as written here.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("Cryptography", text);
        }

        /// <summary>
        /// Maps a TLS protocol version code point (major byte 3, minor byte 1 to 4) to its version
        /// text; a negative id means no TLS is in use and yields the translated "None". Example:
        /// 0x303 is major 3, minor 3, which the switch reports as "1.2"; any other value reads as
        /// "Unknown".
        /// </summary>
        public static string GetTlsVersion(int id)
        {
            if (id < 0)
            {
                return tr("None");
            }
            switch (id)
            {
                case 0x301: return "1.0";
                case 0x302: return "1.1";
                case 0x303: return "1.2";
                case 0x304: return "1.3";
                default: return tr("Unknown");
            }
        }
        /// <summary>
        /// Looks the code point up in m_cipherSuites; negative ids yield "None" and ids not in the
        /// table yield "Unknown". Example: 0xC02F returns "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256".
        /// </summary>
        public static string GetCipherSuiteName(int id)
        {
            if (id < 0)
            {
                return tr("None");
            }
            string name = "";
            if (m_cipherSuites.TryGetValue(id, out name))
            {
                return name;
            }
            return tr("Unknown");
        }

        private static SHA1 m_sha1 = SHA1.Create();
        private static SHA256 m_sha256 = SHA256.Create();

        /// <summary>
        /// Derives a salt that depends only on text. The SHA-256 digest of the text only chooses
        /// two small numbers, a and b, which then drive a fixed 256-term sequence; the decimal text
        /// of that sequence is hashed again and rendered through ConvertArray.ToBinAscii.
        /// </summary>
        public static string GetSalt(string text)
        {
            byte[] bsalt = null;
            SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            bsalt = sha256.ComputeHash(ConvertArray.FromString(text, false));
            // a ends as the last digest byte below 100 and b as the last byte from 2 to 5; the
            // starting values 1 and 2 remain only when no byte falls in those ranges.
            int a = 1;
            int b = 2;
            for (int i = 0; i < bsalt.Length; i++)
            {
                if (bsalt[i] < 100)
                {
                    a = bsalt[i];
                }
                if (bsalt[i] > 1 && bsalt[i] < 6)
                {
                    b = bsalt[i];
                }
            }
            System.Text.StringBuilder complexSalt = new System.Text.StringBuilder();
            for (int i = 0; i < 0x100; i++)
            {
                // In C# ^ is bitwise XOR and binds looser than + and -, so each term is (2*i) XOR
                // (3 - 6*i) XOR (b + a), an int widened to double. With a = 1 and b = 2 the term
                // for i = 0 is 0 XOR 3 XOR 3 = 0.
                double sv = 2 * i ^ 3 - 6 * i ^ b + a;
                complexSalt.Append(sv.ToString());
            }
            return ConvertArray.ToBinAscii(sha256.ComputeHash(ConvertArray.FromString(complexSalt.ToString(), false)));
        }

        /// <summary>
        /// Builds a string of strLen characters by drawing one random byte at a time and keeping
        /// only accepted values. A zero or negative strLen returns an empty string, and the number
        /// of draws varies with how many are rejected.
        /// </summary>
        public static string GenRandomStrings(int strLen, string specialChars = null)
        {
            string passwordStr = string.Empty;
            RNGCryptoServiceProvider rngcsp = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[1];
            // Holds the code of each character in specialChars; since every draw is a single byte,
            // characters above 255 can never be selected.
            HashSet<int> specialCharacters = new HashSet<int>();
            if (!string.IsNullOrEmpty(specialChars))
            {
                foreach (var c in specialChars)
                {
                    specialCharacters.Add(c);
                }
            }
            while (passwordStr.Length < strLen)
            {
                // GetNonZeroBytes never yields 0, so each draw lies between 1 and 255.
                rngcsp.GetNonZeroBytes(bytes);
                int randomVal = bytes[0];
                // The strict bounds accept only '1' to '8' (49 to 56), 'B' to 'Y' (66 to 89) and
                // 'b' to 'y' (98 to 121). The characters '0', '9', 'A', 'Z', 'a' and 'z' are kept
                // only when they are listed in specialChars.
                if ((randomVal > 48 && randomVal < 57) || (randomVal > 65 && randomVal < 90) || (randomVal > 97 && randomVal < 122))
                {
                    passwordStr += Convert.ToChar(randomVal).ToString();
                }
                else if (specialCharacters.Contains(randomVal))
                {
                    passwordStr += Convert.ToChar(randomVal).ToString();
                }
            }
            return passwordStr;
        }

        /// <summary>
        /// Returns the 48-byte SHA-384 digest of the string's UTF-8 bytes. This is a one-way hash,
        /// so this class has no matching decrypt method, and a null string makes GetBytes throw.
        /// </summary>
        public static byte[] Encrypt(string _string)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] password = encoding.GetBytes(_string);
            return new SHA384Managed().ComputeHash(password);
        }

        /// <summary>
        /// Hashes the lower-cased user name followed directly by the password, so "Admin" and
        /// "admin" with the same password give the same 48-byte SHA-384 digest while the case of
        /// the password still matters. ToLower uses the current culture, and a null userName
        /// throws.
        /// </summary>
        public static byte[] EncryptPassword(string userName, string password)
        {
            string s = userName.ToLower() + password;
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] user_password = encoding.GetBytes(s);
            return new SHA384Managed().ComputeHash(user_password);
        }

        /// <summary>
        /// Protects the UTF-8 bytes of the string with Windows DPAPI under the given scope and
        /// returns them as Base64. The optional entropy is also UTF-8 encoded and must be supplied
        /// again to unprotect. Any failure, including a null input, returns an empty string instead
        /// of throwing.
        /// </summary>
        public static string DpapiProtect(string stringToEncrypt, string optionalEntropy,
                                   DataProtectionScope scope)
        {
            try
            {
                return System.Convert.ToBase64String(
                  ProtectedData.Protect(
                       System.Text.Encoding.UTF8.GetBytes(stringToEncrypt),
                       optionalEntropy != null ? System.Text.Encoding.UTF8.GetBytes(optionalEntropy) : null,
                       scope
                  )
                );
            }
            catch { return "";  }
        }

        /// <summary>
        /// Reverses DpapiProtect: the Base64 text is decoded, unprotected with the same entropy and
        /// scope, and read as UTF-8. Invalid Base64, a different entropy, or data protected for
        /// another user or machine all end in the catch and return an empty string, the same result
        /// as unprotecting an empty value.
        /// </summary>
        public static string DpapiUnprotect(string encryptedString, string optionalEntropy,
                                 DataProtectionScope scope)
        {
            try
            {
                return
                  System.Text.Encoding.UTF8.GetString(
                    ProtectedData.Unprotect(
                      System.Convert.FromBase64String(encryptedString),
                      optionalEntropy != null ? System.Text.Encoding.UTF8.GetBytes(optionalEntropy) : null,
                      scope
                    )
                  );
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns the 16-byte MD5 digest of the buffer; the provider is disposed when the using
        /// block ends.
        /// </summary>
        public static byte[] ComputeMD5Hash(byte[] buffer)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                return md5.ComputeHash(buffer);
            }
        }

        /// <summary>
        /// Converts the string with ConvertArray.FromString (flag false) and renders the SHA-1
        /// digest through ConvertArray.ToBinAscii. DateTimeTools.GetDateTimeSHA1 relies on this
        /// overload for its fingerprint.
        /// </summary>
        public static string ComputeSHA1(string val)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                return ConvertArray.ToBinAscii(sha1.ComputeHash(ConvertArray.FromString(val, false)));
            }
        }

        /// <summary>
        /// Uses the same rendering as the string overload, but hashes the bytes exactly as given.
        /// </summary>
        public static string ComputeSHA1(byte[] val)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                return ConvertArray.ToBinAscii(sha1.ComputeHash(val));
            }
        }

        /// <summary>
        /// SHA-256 counterpart of ComputeSHA1(string), using the same ConvertArray conversions on
        /// input and output.
        /// </summary>
        public static string ComputeSHA256(string val)
        {
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                return ConvertArray.ToBinAscii(sha256.ComputeHash(ConvertArray.FromString(val, false)));
            }
        }

        /// <summary>
        /// Returns the raw 32-byte digest and encodes the string as UTF-8 itself instead of calling
        /// ConvertArray.FromString. Its input bytes therefore match those hashed by ComputeSHA256
        /// only if both conversions agree.
        /// </summary>
        public static byte[] ComputeSHA256BA(string val)
        {
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                return sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(val));
            }
        }

        /// <summary>
        /// Compares byte by byte over the length of a and stops at the first difference. If b is
        /// shorter, the index error is caught and false is returned. If b is longer, its extra
        /// bytes are not checked, so a prefix of b returns true and an empty a matches anything. A
        /// null a throws, and so does a null b unless a is empty.
        /// </summary>
        public static bool Match(byte[] a, byte[] b)
        {
            try
            {
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != b[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and then as Base64; Base64Decode reverses this.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Encode(byte[] val)
        {
            return System.Convert.ToBase64String(val);
        }

        /// <summary>
        /// Invalid Base64 throws FormatException here, which is not caught, unlike in the DPAPI
        /// methods.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Maps TLS cipher-suite code points from the IANA registry to suite names for
        /// GetCipherSuiteName; only the listed suites are known, and any other value reads as
        /// "Unknown". The initializer calls Add for each entry, so a duplicated key would throw
        /// during static initialization and break every use of the class.
        /// </summary>
        private static Dictionary<int, string> m_cipherSuites = new Dictionary<int, string>()
        {
                { 0x002F, "TLS_RSA_WITH_AES_128_CBC_SHA" },
                { 0x0035, "TLS_RSA_WITH_AES_256_CBC_SHA" },
                { 0x003B, "TLS_RSA_WITH_NULL_SHA256" },
                { 0x003C, "TLS_RSA_WITH_AES_128_CBC_SHA256" },
                { 0x003D, "TLS_RSA_WITH_AES_256_CBC_SHA256" },
                { 0x0041, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA" },
                { 0x0084, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA" },
                { 0x0092, "TLS_RSA_PSK_WITH_RC4_128_SHA" },
                { 0x0093, "TLS_RSA_PSK_WITH_3DES_EDE_CBC_SHA" },
                { 0x0094, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA" },
                { 0x0095, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA" },
                { 0x0096, "TLS_RSA_WITH_SEED_CBC_SHA" },
                { 0x009C, "TLS_RSA_WITH_AES_128_GCM_SHA256" },
                { 0x009D, "TLS_RSA_WITH_AES_256_GCM_SHA384" },
                { 0x00AC, "TLS_RSA_PSK_WITH_AES_128_GCM_SHA256" },
                { 0x00AD, "TLS_RSA_PSK_WITH_AES_256_GCM_SHA384" },
                { 0x00AE, "TLS_PSK_WITH_AES_128_CBC_SHA256" },
                { 0x00AF, "TLS_PSK_WITH_AES_256_CBC_SHA384" },
                { 0x00B0, "TLS_PSK_WITH_NULL_SHA256" },
                { 0x00B1, "TLS_PSK_WITH_NULL_SHA384" },
                { 0x00B6, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA256" },
                { 0x00B7, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA384" },
                { 0x00B8, "TLS_RSA_PSK_WITH_NULL_SHA256" },
                { 0x00B9, "TLS_RSA_PSK_WITH_NULL_SHA384" },
                { 0x00BA, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0x00C0, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA256" },
                { 0xC006, "TLS_ECDHE_ECDSA_WITH_NULL_SHA" },
                { 0xC007, "TLS_ECDHE_ECDSA_WITH_RC4_128_SHA" },
                { 0xC008, "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA" },
                { 0xC009, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA" },
                { 0xC00A, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA" },
                { 0xC010, "TLS_ECDHE_RSA_WITH_NULL_SHA" },
                { 0xC011, "TLS_ECDHE_RSA_WITH_RC4_128_SHA" },
                { 0xC012, "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA" },
                { 0xC013, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA" },
                { 0xC014, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA" },
                { 0xC023, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256" },
                { 0xC024, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384" },
                { 0xC027, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256" },
                { 0xC028, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384" },
                { 0xC02B, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256" },
                { 0xC02C, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384" },
                { 0xC02F, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256" },
                { 0xC030, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384" },
                { 0xC033, "TLS_ECDHE_PSK_WITH_RC4_128_SHA" },
                { 0xC034, "TLS_ECDHE_PSK_WITH_3DES_EDE_CBC_SHA" },
                { 0xC035, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA" },
                { 0xC036, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA" },
                { 0xC037, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256" },
                { 0xC038, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384" },
                { 0xC039, "TLS_ECDHE_PSK_WITH_NULL_SHA" },
                { 0xC03A, "TLS_ECDHE_PSK_WITH_NULL_SHA256" },
                { 0xC03B, "TLS_ECDHE_PSK_WITH_NULL_SHA384" },
                { 0xC03C, "TLS_RSA_WITH_ARIA_128_CBC_SHA256" },
                { 0xC03D, "TLS_RSA_WITH_ARIA_256_CBC_SHA384" },
                { 0xC048, "TLS_ECDHE_ECDSA_WITH_ARIA_128_CBC_SHA256" },
                { 0xC049, "TLS_ECDHE_ECDSA_WITH_ARIA_256_CBC_SHA384" },
                { 0xC04C, "TLS_ECDHE_RSA_WITH_ARIA_128_CBC_SHA256" },
                { 0xC04D, "TLS_ECDHE_RSA_WITH_ARIA_256_CBC_SHA384" },
                { 0xC050, "TLS_RSA_WITH_ARIA_128_GCM_SHA256" },
                { 0xC051, "TLS_RSA_WITH_ARIA_256_GCM_SHA384" },
                { 0xC05C, "TLS_ECDHE_ECDSA_WITH_ARIA_128_GCM_SHA256" },
                { 0xC05D, "TLS_ECDHE_ECDSA_WITH_ARIA_256_GCM_SHA384" },
                { 0xC060, "TLS_ECDHE_RSA_WITH_ARIA_128_GCM_SHA256" },
                { 0xC061, "TLS_ECDHE_RSA_WITH_ARIA_256_GCM_SHA384" },
                { 0xC064, "TLS_PSK_WITH_ARIA_128_CBC_SHA256" },
                { 0xC065, "TLS_PSK_WITH_ARIA_256_CBC_SHA384" },
                { 0xC066, "TLS_DHE_PSK_WITH_ARIA_128_CBC_SHA256" },
                { 0xC067, "TLS_DHE_PSK_WITH_ARIA_256_CBC_SHA384" },
                { 0xC068, "TLS_RSA_PSK_WITH_ARIA_128_CBC_SHA256" },
                { 0xC069, "TLS_RSA_PSK_WITH_ARIA_256_CBC_SHA384" },
                { 0xC06E, "TLS_RSA_PSK_WITH_ARIA_128_GCM_SHA256" },
                { 0xC06F, "TLS_RSA_PSK_WITH_ARIA_256_GCM_SHA384" },
                { 0xC070, "TLS_ECDHE_PSK_WITH_ARIA_128_CBC_SHA256" },
                { 0xC071, "TLS_ECDHE_PSK_WITH_ARIA_256_CBC_SHA384" },
                { 0xC072, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC073, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC074, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC075, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC076, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC077, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC078, "TLS_ECDH_RSA_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC079, "TLS_ECDH_RSA_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC07A, "TLS_RSA_WITH_CAMELLIA_128_GCM_SHA256" },
                { 0xC07B, "TLS_RSA_WITH_CAMELLIA_256_GCM_SHA384" },
                { 0xC086, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_GCM_SHA256" },
                { 0xC087, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_GCM_SHA384" },
                { 0xC08A, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_GCM_SHA256" },
                { 0xC08B, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_GCM_SHA384" },
                { 0xC08E, "TLS_PSK_WITH_CAMELLIA_128_GCM_SHA256" },
                { 0xC08F, "TLS_PSK_WITH_CAMELLIA_256_GCM_SHA384" },
                { 0xC092, "TLS_RSA_PSK_WITH_CAMELLIA_128_GCM_SHA256" },
                { 0xC093, "TLS_RSA_PSK_WITH_CAMELLIA_256_GCM_SHA384" },
                { 0xC094, "TLS_PSK_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC095, "TLS_PSK_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC098, "TLS_RSA_PSK_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC099, "TLS_RSA_PSK_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC09A, "TLS_ECDHE_PSK_WITH_CAMELLIA_128_CBC_SHA256" },
                { 0xC09B, "TLS_ECDHE_PSK_WITH_CAMELLIA_256_CBC_SHA384" },
                { 0xC09C, "TLS_RSA_WITH_AES_128_CCM" },
                { 0xC09D, "TLS_RSA_WITH_AES_256_CCM" },
                { 0xC0A0, "TLS_RSA_WITH_AES_128_CCM_8" },
                { 0xC0A1, "TLS_RSA_WITH_AES_256_CCM_8" },
                { 0xC0A4, "TLS_PSK_WITH_AES_128_CCM" },
                { 0xC0A5, "TLS_PSK_WITH_AES_256_CCM" },
                { 0xC0A8, "TLS_PSK_WITH_AES_128_CCM_8" },
                { 0xC0A9, "TLS_PSK_WITH_AES_256_CCM_8" },
                { 0xC0AA, "TLS_PSK_DHE_WITH_AES_128_CCM_8" },
                { 0xC0AB, "TLS_PSK_DHE_WITH_AES_256_CCM_8" },
                { 0xC0AC, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM" },
                { 0xC0AD, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM" },
                { 0xC0AE, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8" },
                { 0xC0AF, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM_8" },
                { 0xCCA8, "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256" },
                { 0xCCA9, "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256" },
                { 0xCCAC, "TLS_ECDHE_PSK_WITH_CHACHA20_POLY1305_SHA256" },
                { 0xCCAE, "TLS_RSA_PSK_WITH_CHACHA20_POLY1305_SHA256" }
        };
    }
}
