/*
 * Wraps a certificate and, on construction, parses its subject name into a key/value dictionary
 * exposed by Subject; for a null certificate Subject stays null.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class CertificateInfo
    {
        private X509Certificate2 m_certificate;
        private Dictionary<string, string> m_subject;

        public X509Certificate2 Certificate => m_certificate;

        public Dictionary<string, string> Subject => m_subject;

        public CertificateInfo(X509Certificate2 cert)
        {
            m_certificate = cert;
            if (cert != null)
            {
                InitSubject(cert.Subject);
            }
        }

        private void InitSubject(string subject)
        {
            m_subject = new Dictionary<string, string>();
            string[] pairs = subject.Split(',');

            string lastKey = null;
            foreach (var pair in pairs)
            {
                int delimiter = pair.IndexOf('=');
                // A piece with no key or no value is taken as the tail of a quoted value split at
                // an inner comma, e.g. O="A, B" splits into O="A and B", rejoined below as A, B.
                if (delimiter > 0 && delimiter < pair.Length - 1)
                {
                    var key = pair.Substring(0, delimiter).Trim();
                    var value = pair.Substring(delimiter + 1).Trim();
                    lastKey = key;
                    // A repeated key keeps only its last value.
                    m_subject[key] = value;
                }
                else if (lastKey != null)
                {
                    m_subject[lastKey] = (m_subject[lastKey] + "," + pair).Trim(new[] { '"', ' ' });
                }
            }
        }
    }
}
