using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The user management page: the texts that the certificate pages share and the lookup of a
    /// certificate's issuer.
    /// </summary>
    public class ConfAdvUserManagement2
    {
        public static readonly string NotYetSaved = tr("Not yet saved on all devices.");
        public static readonly string NotYetDeleted = tr("Not yet deleted on all devices.");
        public static readonly string UsedForCurrentSession = tr("Used for the current session; it cannot be deleted.");
        public static readonly string UsedAsServerCertificate = tr("Used as server certificate; it cannot be deleted.");

        private static string tr(string text)
        {
            return Translator.Translate("ConfAdvUserManagement2", text);
        }

        /// <summary>
        /// The certificate that issued cert, from the certificate stores of this computer; the
        /// certificate itself when it is self-signed; null when the issuer is not at hand.
        /// </summary>
        public static X509Certificate2 GetIssuerCert(X509Certificate2 cert)
        {
            if (cert.SubjectName.RawData.Length == cert.IssuerName.RawData.Length && cert.Subject == cert.Issuer)
                return cert;
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                chain.Build(cert);
                return chain.ChainElements.Count > 1 ? chain.ChainElements[1].Certificate : null;
            }
        }
    }
}
