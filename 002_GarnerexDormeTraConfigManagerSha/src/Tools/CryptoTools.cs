/*
 * Gathers small cryptography helpers. They list NCrypt storage providers, load a certificate file,
 * map hash names to framework types, and build subject names, key format strings and smart-card
 * reader scopes. None of the helpers calls another.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Tools
{
    using Garnerex.DormeTra.ConfigManager.Shared.NativeInterop;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.IO;
    using System.Security;
    using System.Linq;

    public static class CryptoTools
    {
        public static readonly X509KeyStorageFlags[] KeySets = new[]
        {
           X509KeyStorageFlags.MachineKeySet,
           X509KeyStorageFlags.DefaultKeySet,
           X509KeyStorageFlags.PersistKeySet,
           X509KeyStorageFlags.UserKeySet
        };

        public static IEnumerable<string> StorageProviders
        {
            get
            {
                var result = new List<string>();

                // The status code is discarded, so the loop relies only on the out count. A fresh
                // list is built on every get.
                _ = NCrypt.NCryptEnumStorageProviders(out int pdwProviderCount, out IntPtr ppProviderList, 0);

                for (int counter = 0; counter < pdwProviderCount; counter++)
                {
                    // Each provider entry is two pointers, a name then a comment. So entry i
                    // starts at 2 * pointer size * i, which is offset 32 for i = 2 on 64-bit, and
                    // only its first pointer is read.
                    IntPtr providerName = Marshal.ReadIntPtr(ppProviderList, (Marshal.SizeOf(typeof(IntPtr)) * 2 * counter));

                    result.Add(Marshal.PtrToStringUni(providerName));
                }

                _ = NCrypt.NCryptFreeBuffer(ppProviderList);

                return result;
            }
        }

        /// <summary>
        /// Throws a plain Exception when the path does not exist. Otherwise it loads with
        /// Exportable so any private key can be exported later, and a null password is passed
        /// through.
        /// </summary>
        public static X509Certificate2 GetCertificateFromFile(string path, SecureString password = null)
        {
            if (!File.Exists(path))
            {
                throw new Exception("File not found");
            }

            return new X509Certificate2(path, password, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "sha1", null or an unknown name all fall to the
        /// discard arm and give SHA256.
        /// </summary>
        public static HashAlgorithmName GetHashAlgorithmName(string hashName)
        {
            return hashName switch
            {
                "MD5" => HashAlgorithmName.MD5,
                "SHA1" => HashAlgorithmName.SHA1,
                "SHA384" => HashAlgorithmName.SHA384,
                "SHA512" => HashAlgorithmName.SHA512,
                _ => HashAlgorithmName.SHA256,
            };
        }

        /// <summary>
        /// Same names and SHA-256 fallback as GetHashAlgorithmName, but yields CngAlgorithm values.
        /// </summary>
        public static CngAlgorithm GetCngAlgorithm(string hashName)
        {
            return hashName switch
            {
                "MD5" => CngAlgorithm.MD5,
                "SHA1" => CngAlgorithm.Sha1,
                "SHA384" => CngAlgorithm.Sha384,
                "SHA512" => CngAlgorithm.Sha512,
                _ => CngAlgorithm.Sha256,
            };
        }

        /// <summary>
        /// Builds a space-separated subject name and drops only null parts, so ("web", countryName:
        /// "DE") gives "CN=web C=DE". An empty string is kept and gives "O=", and values are not
        /// escaped.
        /// </summary>
        public static string GetCertificateSubjectName(string commonName,
                                                       string organizationName = null,
                                                       string organizationUnitName = null,
                                                       string localityName = null,
                                                       string stateOrProvinceName = null,
                                                       string countryName = null)
        {
            return string.Join(" ", new[]
            {
                "CN=" + commonName, organizationName == null ? null : "O=" + organizationName,
                organizationUnitName == null ? null : "OU=" + organizationUnitName, localityName == null ? null : "L=" + localityName,
                stateOrProvinceName == null ? null : "S=" + stateOrProvinceName, countryName == null ? null : "C=" + countryName
            }.Where(part => part != null));
        }

        /// <summary>
        /// Case-insensitive substring test, so any name containing "platform" or "tpm" in any case
        /// matches. A null name throws.
        /// </summary>
        public static bool IsCertificateProviderTPM(string providerName)
        {
            return providerName.ToUpperInvariant().Contains("PLATFORM") || providerName.ToUpperInvariant().Contains("TPM");
        }

        /// <summary>
        /// Joins with underscores, for example ("RSA", "2048") gives "RSA_2048".
        /// </summary>
        public static string GetCertificateKeyFormat(string algorithm, string length)
        {
            return $"{algorithm}_{length}";
        }

        public static string GetCertificateKeyFormat(string algorithm, int length)
        {
            return $"{algorithm}_{length}";
        }

        /// <summary>
        /// Three-part form: ("E", "RSA", "2048") gives "E_RSA_2048".
        /// </summary>
        public static string GetCertificateKeyFormat(string enhanced, string algorithm, string length)
        {
            return $"{enhanced}_{algorithm}_{length}";
        }

        /// <summary>
        /// Uppercase hex bytes separated by hyphens, for example {0x3B, 0x8F} gives "3B-8F". Null
        /// is treated as empty and gives an empty string.
        /// </summary>
        public static string GetATR(byte[] bytes)
        {
            return BitConverter.ToString(bytes ?? Array.Empty<byte>());
        }

        /// <summary>
        /// Null or empty gives null. Otherwise the name is wrapped between \\.\ and a trailing
        /// backslash, so "Reader 1" gives \\.\Reader 1\.
        /// </summary>
        public static string GetScopeFromReader(string readerName)
        {
            if (string.IsNullOrEmpty(readerName))
            {
                return null;
            }
            return @"\\.\" + readerName + @"\";
        }
    }
}
