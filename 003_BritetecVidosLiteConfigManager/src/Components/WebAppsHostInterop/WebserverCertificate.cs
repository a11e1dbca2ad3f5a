/*
 * Makes sure a self-signed localhost certificate exists in the current user's personal store,
 * reached through the software key store, and returns its subject and thumbprint.
 * CertificateDetails searches the store by simple name. A match that expires within a day, or
 * whose key usage is not server authentication alone, is deleted. When no usable certificate
 * remains, a new RSA 4096 certificate valid for one year is created and the method calls itself to
 * read it back. The certificate it finds is kept in the static Certificate property.
 */
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Certificates;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    class WebServerCertificate
    {
        internal static StoreName StoreName { get; } = StoreName.My;
        internal static StoreLocation StoreLocation { get; } = StoreLocation.CurrentUser;
        /// <summary>
        /// Holds the certificate found by the latest search; it is null until a search has found
        /// one.
        /// </summary>
        internal static X509Certificate2 Certificate { get; private set; } = null;

        internal static async Task<(string subjectName, string thumbprint)> CertificateDetails()
        {
            // The name of the localhost certificate
            string subjectName = $"{ typeof(Builder).Namespace.ToLower()?.Replace(".", "-")}-web-server";

            var keyStore = Store.Instance.GetStore(Store.KeyLocation.SoftKeyStore,
                                            SoftwareKeyStore.GetTarget(StoreLocation, StoreName), false);
            string keyName = null;
            var recreate = false;
            // Check for localhost certificate
            foreach (var keyCert in keyStore.GetKeys())
            {
                if (keyCert.Value.Certificate != null)
                {
                    var certName = keyCert.Value.Certificate.GetNameInfo(X509NameType.SimpleName, false);
                    // Compared without regard to case, and only the first matching certificate is
                    // examined because of the break below.
                    if (certName.Equals(subjectName, StringComparison.OrdinalIgnoreCase))
                    {
                        // A certificate whose NotAfter lies, for example, 20 hours from now falls
                        // within the one-day window and is replaced.
                        if (keyCert.Value.Certificate.NotAfter <= DateTime.UtcNow.AddDays(1))
                        {
                            // Certificate will go out of date tomorrow, schedule for recreation
                            recreate = true;
                        }

                        // Validate server authenication
                        if (!HasServerAuthExtension(keyCert.Value.Certificate))
                        {
                            recreate = true;
                        }

                        // The key name is kept even when recreation is scheduled, so the stale key
                        // can be deleted below.
                        keyName = keyCert.Key;
                        Certificate = keyCert.Value.Certificate;
                        break;
                    }
                }
            }

            if (recreate)
            {
                // Certificate still holds the deleted certificate until the recursive search
                // replaces it.
                keyStore.DeleteKey(keyName);
                keyName = null;
            }

            // Reached when nothing matched or the match was just deleted.
            if (string.IsNullOrEmpty(keyName))
            {
                var oids = new OidCollection();
                // Server Authentication
                oids.Add(new Oid("1.3.6.1.5.5.7.3.1"));

                // Marked critical, so clients that honour the extension accept the certificate
                // only for the usages listed.
                var uses = new X509EnhancedKeyUsageExtension(oids, critical: true);

                await Crypto.CreateSelfSignedCertificate(
                        // Cert name
                        new X500DistinguishedName($"CN={subjectName}"),
                        keyStore,
                         CngAlgorithm.Rsa,
                         4096,
                        string.Empty,
                        DateTime.Now.ToUniversalTime(), // Start time
                        DateTime.Now.AddYears(1), // End time
                        null,
                        CngKeyUsages.Signing | CngKeyUsages.KeyAgreement,
                        IntPtr.Zero,
                        uses); // Enhanced key usage for this certificate

                // Searches again so the returned thumbprint comes from the stored certificate
                // rather than from the creation call.
                return await CertificateDetails();
            }

            // The subject is returned in distinguished name form; the thumbprint is null if
            // Certificate is null.
            return ("CN=" + subjectName, Certificate?.Thumbprint);
        }

        /// <summary>
        /// Asssert that the OID "1.3.6.1.5.5.7.3.1" (Server Authentication) added by the function CreateSelfSignedCertificate is the only one in the certificate
        /// </summary>
        /// <returns>true if the certificate contain only the OID "1.3.6.1.5.5.7.3.1" otherwise false</returns>
        private static bool HasServerAuthExtension(X509Certificate2 certificate)
        {
            // Returning false here schedules a certificate without extensions for recreation.
            if (certificate == null || certificate.Extensions == null)
            {
                return false;
            }

            var extention = certificate.Extensions.GetEnumerator();

            // iterate extensions
            while (extention.MoveNext())
            {
                var oid = extention.Current.Oid;
                // The first extended key usage extension decides the result; if it cannot be read
                // as an enhanced key usage extension, the answer is false.
                if (oid.Value == CryptoConstants.ExtendedKeyUsageOid)
                {
                    var enhancedKeyUsage = extention.Current as X509EnhancedKeyUsageExtension;
                    if (enhancedKeyUsage != null)
                    {
                        var enumerator = enhancedKeyUsage.EnhancedKeyUsages.GetEnumerator();

                        // iterate enhanced key usages
                        while (enumerator.MoveNext())
                        {
                            var oid_EnhancedKeyUsage = enumerator.Current;

                            // A certificate listing server and client authentication has Count 2
                            // and fails, so it is recreated.
                            if (oid_EnhancedKeyUsage.Value == "1.3.6.1.5.5.7.3.1") // Oid for Server Auth
                                return enhancedKeyUsage.EnhancedKeyUsages.Count == 1;                             
                        }
                    }
                    return false;
                }
            }
            // No extended key usage extension at all also counts as a failure.
            return false;
        }
    }
}
