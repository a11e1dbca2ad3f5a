/*
 * Wraps a CNG key together with its certificate, a fallback name and a provider string. Name
 * prefers the key's own container name for persisted keys outside the software provider and
 * otherwise returns the stored name. The Name setter only has an effect when there is no key or
 * the key is ephemeral. When no certificate was given, Certificate reads one from the key's smart
 * card certificate property. Dispose resets the certificate and disposes the key, clearing both
 * references.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates {
    public class CngKeyData : IDisposable {
        internal string m_name = string.Empty;
        internal string Provider = string.Empty;
        public CngKey Key;
        private X509Certificate2 m_certificate;

        /// <summary>
        /// Exceptions from reading the provider or key name are swallowed, so Name falls back to
        /// m_name. For example, a persisted card key named "k1" reports "k1" even when m_name holds
        /// a reader path.
        /// </summary>
        public string Name {
            get {
                string result = m_name;
                try {
                    if (Key != null) {
                        if (Key.Provider.Provider != CngProvider.MicrosoftSoftwareKeyStorageProvider.Provider && !Key.IsEphemeral) {
                            result = Key.KeyName;
                        }
                    }
                } catch (System.Exception) {
                }
                return result;
            }
            // For a persisted key the assignment is dropped, and Name keeps returning the key name
            // or the name given to the constructor.
            set {
                if (Key == null || Key.IsEphemeral) {
                    m_name = value;
                }
            }
        }

        public string GuiNameSubject {
            get {
                string s = string.Empty;
                if (Certificate != null) {
                    try {
                        s = Certificate.Subject;
                    } catch (System.Exception) {
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Tries the DNS name from the subject alternative name first and then the subject's DNS
        /// name; returns an empty string when there is no certificate or an error occurs.
        /// </summary>
        public string GuiNameCN {
            get {
                string s = string.Empty;
                if (Certificate != null) {
                    try {
                        s = Certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false);
                        if (string.IsNullOrEmpty(s)) {
                            s = Certificate.GetNameInfo(X509NameType.DnsName, false);
                        }
                    } catch (System.Exception) {
                    }
                }
                return s;
            }
        }
        /// <summary>
        /// Once a certificate is found it is cached in m_certificate. If the key has no certificate
        /// property, or reading fails, the field stays null and the next get tries again.
        /// </summary>
        public X509Certificate2 Certificate {
            get {
                if (m_certificate == null) {
                    try {
                        if (Key != null && !Key.Handle.IsInvalid && !Key.Handle.IsClosed)
						{
                            CngProperty prop = new CngProperty();
                            if (Key.HasProperty(CngProperties.SmartCardKeyCertificate, CngPropertyOptions.None)) {
                                prop = Key.GetProperty(CngProperties.SmartCardKeyCertificate, CngPropertyOptions.None);
                                byte[] data = prop.GetValue();
                                if (data != null) {
                                    m_certificate = new X509Certificate2(data);
                                }
                            }
                        }
                    } catch (System.Exception) {
                    }
                }
                return m_certificate;
            }
            set {
                m_certificate = value;
            }
        }

        /// <summary>
        /// A null name or provider replaces the empty-string defaults of the fields.
        /// </summary>
        public CngKeyData(CngKey cngKey, X509Certificate2 cert, string name = null, string provider = null) {
            Key           = cngKey;
            m_certificate = cert;
            m_name        = name;
            Provider      = provider;
        }

        /// <summary>
        /// Both fields are nulled after release, so calling Dispose again does nothing, but Key and
        /// Certificate are gone afterwards.
        /// </summary>
        public void Dispose() {
            if (m_certificate != null) {
                m_certificate.Reset();
                m_certificate = null;
            }

            if (Key != null)
            {
                Key.Dispose();
                Key = null;
            }

            m_name = null;
        }
    }

    /// <summary>
    /// Property names passed as strings to HasProperty and GetProperty, and to NCryptSetProperty
    /// when a certificate is written to a card key.
    /// </summary>
    public sealed class CngProperties {
        public const string Length                    = "Length";
        public const string Lengths                   = "Lengths";
        public const string SmartCardReader           = "SmartCardReader";
        public const string SmartCardKeyCertificate   = "SmartCardKeyCertificate";
        public const string PinID                     = "SmartCardPinId";
        public const string PinInfo                   = "SmartCardPinInfo";
        public const string SmartCardGuid             = "SmartCardGuid";    
    }
}
