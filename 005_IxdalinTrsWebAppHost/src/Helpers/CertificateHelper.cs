/*
 * Lets TLS connections accept server certificates that the platform cannot chain to a trusted
 * root, provided the certificate or a chain element is signed by one of two root certificates
 * embedded as PEM resources. The callback made by CreateRemoteCertificateValidationCallback calls
 * CheckInternalCerts. That method first rules out chain problems other than trust and
 * revocation-lookup ones, then uses IsSignedByInternalCa to verify signatures with BouncyCastle
 * against the lazily loaded CA list. An optional extra callback decides anything still rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

/// <summary>Helper class for loading and managing certificates.</summary>
internal static class CertificateHelper
{
    /// <summary>
    /// Loaded once on first use and then shared. Lazy caches a thrown exception, so a missing or
    /// malformed resource makes every later check that reaches this list throw again.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<X509Certificate>> InternalCaCertificates =
        new(() => LoadCaCertificates());

    /// <summary>Default validation callback for remote certificate validation.</summary>
    internal static RemoteCertificateValidationCallback CreateRemoteCertificateValidationCallback(
        RemoteCertificateValidationCallback? additionalCallback = null) =>
        (request, certificate, chain, sslPolicyErrors) =>
        {
            // Checked in this order. No errors accepts at once. Exactly
            // RemoteCertificateChainErrors, compared with ==, goes to the internal CA check, so a
            // name mismatch combined with chain errors skips that check. Next comes the optional
            // additionalCallback, and anything left is rejected.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // Try to allow the certificate by checking if it is signed by internal CAs
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors &&
                CheckInternalCerts(certificate, chain))
            {
                return true; // Allow the certificate
            }

            // If a custom callback is provided, use it
            if (additionalCallback != null && additionalCallback(request, certificate, chain, sslPolicyErrors))
            {
                return true;
            }

            return false;
        };

    /// <summary>Gets a certificate embedded in the custom resources.</summary>
    /// <param name="resourceName">The certificate name.</param>
    internal static X509Certificate GetCertificateFromResource(string resourceName)
    {
        // The resource bytes are decoded as UTF-8 text because the PEM reader works on characters.
        var certificateBytes = ResourcesHelper.GetEmbeddedResource(resourceName);

        // Parse using BouncyCastle
        using var stringReader = new StringReader(Encoding.UTF8.GetString(certificateBytes));
        using var pemReader = new PemReader(stringReader);
        // Only the first PEM object in the text is read; a private key or any other
        // non-certificate object fails the type test below and raises InvalidDataException.
        var cert = pemReader.ReadObject();

        if (cert is not X509Certificate bcCert)
        {
            throw new InvalidDataException("Failed to load the cert " + resourceName + " from PEM.");
        }

        return bcCert;
    }

    private static IReadOnlyList<X509Certificate> LoadCaCertificates()
    {
        var caCertificates = new List<X509Certificate>();

        var testCbsCert = GetCertificateFromResource("Test_CBS_Root_CA.pem");
        if (testCbsCert != null)
        {
            caCertificates.Add(testCbsCert);
        }

        var stCert = GetCertificateFromResource("Ixdalin_ST_Root_CA.pem");
        if (stCert != null)
        {
            caCertificates.Add(stCert);
        }

        return caCertificates;
    }

    private static bool CheckInternalCerts(System.Security.Cryptography.X509Certificates.X509Certificate certificate,
        X509Chain chain)
    {
        if (certificate == null)
        {
            return false;
        }

        // A chain with any status besides untrusted root, partial chain or unknown or offline
        // revocation is refused here. Expired or otherwise broken chains therefore cannot be
        // accepted through the internal CA check.
        if (chain != null && !HasOnlyTrustErrors(chain))
        {
            return false;
        }

        // The certificate itself is tested first. Otherwise each chain element is tested in the
        // order the platform built the chain, and the first one signed by an internal CA accepts
        // the certificate.
        if (IsSignedByInternalCa(certificate))
        {
            return true;
        }

        if (chain == null)
        {
            return false;
        }

        foreach (var element in chain.ChainElements)
        {
            if (IsSignedByInternalCa(element.Certificate))
            {
                return true;
            }
        }

        return false;
    }

    private static bool HasOnlyTrustErrors(X509Chain chain)
    {
        const X509ChainStatusFlags allowed = X509ChainStatusFlags.UntrustedRoot |
                                             X509ChainStatusFlags.PartialChain |
                                             X509ChainStatusFlags.RevocationStatusUnknown |
                                             X509ChainStatusFlags.OfflineRevocation;
        // Each status is masked with the complement of the allowed flags. UntrustedRoot alone
        // masks to NoError and passes, while UntrustedRoot together with NotTimeValid leaves
        // NotTimeValid and fails. An empty ChainStatus passes, since All is true over no elements.
        return chain.ChainStatus.All(status => (status.Status & ~allowed) == X509ChainStatusFlags.NoError);
    }

    private static bool IsSignedByInternalCa(System.Security.Cryptography.X509Certificates.X509Certificate systemCertificate)
    {
        var certParser = new X509CertificateParser();
        // Converts the platform certificate to BouncyCastle form through its raw DER bytes so its
        // signature can be verified here.
        var bcCert = certParser.ReadCertificate(systemCertificate.GetRawCertData());

        // A certificate outside its validity period is rejected before any signature check.
        if (!bcCert.IsValidNow)
        {
            return false;
        }

        foreach (var caCert in InternalCaCertificates.Value)
        {
            try
            {
                // Verify throws when the signature does not match this CA's key. The two caught
                // exception types move on to the next CA, while any other exception leaves the
                // method.
                bcCert.Verify(caCert.GetPublicKey());
                return true;
            }
            catch (InvalidKeyException)
            {
            }
            catch (SignatureException)
            {
            }
        }

        return false;
    }
}
