/*
 * Decides whether connections to devices and servers meet the configured encryption and
 * certificate trust policy, and keeps the user's per-host trust exceptions. A certificate passes
 * through DefaultValidationSettings, which can raise the level for listed hosts, and then into the
 * private ValidateRemoteCertificate. That method checks the known-hosts exceptions, then the
 * embedded trusted certificates, then CalculateTrustLevel, which builds an X509Chain from one of
 * three policy builders and filters its status list; an untrusted result may prompt the user and
 * record a new exception. The EncryptionPassed overloads map the resulting TrustLevel and the
 * EncryptConnection setting to a ConnectionReqStatus. All state is static and shared: policy
 * fields loaded by Init, the embedded certificate lists and the known-hosts map, each loaded
 * lazily, the last two under their own locks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.GCALib;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Security.Authentication;
using System.Net.Http;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Garnerex.DormeTra.ConfigManager.Shared;
using System.Security.Cryptography.Xml;
using System.Linq;
using System.Collections;
using System.IO;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Certificates;
using System.Xml.Linq;
using System.Security.Cryptography.Pkcs;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using Britetec.VidosLite.ConfigManager.Settings;
using static Britetec.VidosLite.ConfigManager.Certificates.MicroCA;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.IO.Compression;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Utility class for security.
    /// </summary>
    public class CMSecurity
    {
        /// <summary>
        /// Display text for each trust level. The NoCertificate entry becomes the error message
        /// when the input is not empty but holds only null certificates. These strings are not
        /// passed through tr.
        /// </summary>
        public static Dictionary<TrustLevel,String> StatusTrustLevel =new Dictionary<TrustLevel, string>()
        {{TrustLevel.Trusted    ,"Trusted"},
         {TrustLevel.NotTrusted ,"Not trusted"},
         {TrustLevel.NoCertificate,"No certificate"},
         {TrustLevel.Unknown,"Unknown"},
        };
        /// <summary>
        /// Becomes true whenever CertificateVerificationLevel is assigned, including from Init.
        /// Until then the first CalculateTrustLevel call runs Init to load the security settings.
        /// </summary>
        static bool initialized = false;
        /// <summary>
        /// Defaults used until Init reads the settings: encryption required, only trusted
        /// certificates accepted, password policy on, seal checking off.
        /// </summary>
        private static EncryptionEn m_connectionEncryption = EncryptionEn.Required;
        private static X509CertificateVerification m_authenticateCertificate = X509CertificateVerification.Trusted;
        private static bool m_passwordPolicy = true;
        private static bool m_sealIntegrity = false;

        /// <summary>
        /// Backing field for ValidationWithCmPolicies; null means no validator has been chosen yet.
        /// </summary>
        private static CertificateValidation s_certValidationCallback = null;
        /// <summary>
        /// Host patterns that always get Trusted-level validation with a user prompt allowed. A
        /// leading "*." matches any host ending in the rest of the pattern, as
        /// DefaultValidationSettings tests it.
        /// </summary>
        internal static List<string> s_strictValidationList=new List<string>() {
         "*.cbs.vendor-portal.example","*.remote.vendor-portal.example" ,"*.mozorg.cdn.mozilla.net",  "*.cbs.cloud-one.example" ,"*.cbs.cloud-two.example" };
        /// <summary>
        /// The validator other code calls. On first read it falls back to the public five-argument
        /// ValidateRemoteCertificate, which applies DefaultValidationSettings, and the setter can
        /// replace it. Init resets it to that same default.
        /// </summary>
        internal static CertificateValidation ValidationWithCmPolicies
        {
             get
            {
                if (s_certValidationCallback == null)
                {
                    s_certValidationCallback = ValidateRemoteCertificate;
                }
                return s_certValidationCallback;

            }
           set { s_certValidationCallback = value; }
        }

        /// <summary>
        /// Hosts that are always validated in strict mode
        /// </summary>
        private static IEnumerable<string> HostsWithStrictValidation
        {
            // Built fresh on each enumeration, so the portal URL setting and the update server URL
            // are read at check time, after the fixed patterns.
            get
            {
                foreach (var url in s_strictValidationList)
                {
                    yield return url;
                }
                yield return Settings.Settings.GetString(Settings.Settings.IxdalinRemotePortalURLPath, true, true);
                yield return CheckUpdate.ServerUrl;

            }
        }

        /// <summary>
        /// Looks up the translation of text under the CMSecurity context; the user-visible messages
        /// here go through it.
        /// </summary>
        private static String tr(string text)
        {
            return Translator.Translate("CMSecurity", text);
        }

       
        /// <summary>
        /// Returns trusted chain
        /// </summary>
        /// <param name="chainOfCertficates"></param>
        /// <returns></returns>
        public static X509Chain TrustedChain(IEnumerable<X509Certificate2> chainOfCertficates)
        {
            // Chain policy for the Trusted level. Revocation is checked for every element, but
            // only against cached data (Offline), and an unknown root revocation state is ignored.
            // Online retrieval is capped at three seconds. Unknown authorities are not allowed, so
            // an UntrustedRoot status remains, and IgonreChainStatus accepts it only when the root
            // is one of the embedded CA certificates.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreRootRevocationUnknown;
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 3);
            if (chainOfCertficates!=null)
            {
                // The supplied certificates only help the chain engine find issuers; putting them
                // in ExtraStore does not make any of them a trusted root.
                chain.ChainPolicy.ExtraStore.AddRange(chainOfCertficates.ToArray());
            }
            // Reading TrustedCACerts loads the embedded certificates on first use, so the first
            // chain built here pays that cost.
            if (TrustedCACerts.Count() > 0)
            {
                chain.ChainPolicy.ExtraStore.AddRange(TrustedCACerts.ToArray());
            }
            return chain;
        }

        // Load custom trusted cert from resources
        static object Lock = new object();
        /// <summary>
        /// Embedded certificates split by CertificateCache.IsCA. CA certificates go into chain
        /// extra stores and are matched as roots; the others are accepted directly for strict-mode
        /// hosts. Both lists stay null until GetTrustedCerts runs.
        /// </summary>
        static List<X509Certificate2> s_trustedCAcerts = null;
        static List<X509Certificate2> s_trustedCerts = null;
        /// <summary>
        /// Either getter loads both lists at once under Lock on first access, so they are filled
        /// exactly once however many threads ask.
        /// </summary>
        public static IEnumerable<X509Certificate2> TrustedCACerts
        {
            get
            {
                lock (Lock)
                {
                    if (s_trustedCAcerts == null)
                    {
                        GetTrustedCerts();
                    }
                    return s_trustedCAcerts;
                }
            }
        }

        static List<X509Certificate2> TrustedCerts
        {
            get
            {
                lock (Lock)
                {
                    if (s_trustedCerts == null)
                    {
                        GetTrustedCerts();
                    }
                    return s_trustedCerts;
                }
            }
        }

        /// <summary>
        /// Reads every manifest resource whose name starts with the fixed trusted-certificate
        /// prefix, imports it and files it as CA or leaf. Callers hold Lock. Both lists are created
        /// before the loop, so a resource that fails to read or import is skipped and the lists end
        /// up empty rather than null.
        /// </summary>
        static private void GetTrustedCerts()
        {
            s_trustedCAcerts = new List<X509Certificate2>();
            s_trustedCerts = new List<X509Certificate2>();

            // Get trusted certificates from resources
            var resources=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(x => x.StartsWith("Britetec.VidosLite.ConfigManager.TrustedCerts"));
            foreach (var name in resources)
            {
                try
                {
                    using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
                    {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, (int)stream.Length);
                        X509Certificate2 cert = new X509Certificate2();
                        cert.Import(bytes);

                        if (cert != null)
                        {
                            // For each certificate, check if it is a CA
                            if (CertificateCache.IsCA(cert))
                            {
                                s_trustedCAcerts.Add(cert);
                            }
                            else
                            {
                                s_trustedCerts.Add(cert);
                            }
                        }
                    }
                }
                catch 
                {
                    continue;
                }
            }
           
        }

        /// <summary>
        /// Chain policy for the Valid level. Unknown authorities are allowed, and only the end
        /// certificate's revocation is checked against cached data. The extra store gets the
        /// supplied certificates, the embedded CA certificates and the MicroCA certificate, so
        /// chains to any of them can be completed. IgonreChainStatus also lets UntrustedRoot and
        /// PartialChain pass at this level. ShowCertificate reuses it to assemble a chain for
        /// display.
        /// </summary>
        public static X509Chain AnyChain(IEnumerable<X509Certificate2> chainOfCertficates)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority| X509VerificationFlags.IgnoreRootRevocationUnknown;
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 3);
            if (chainOfCertficates != null)
            {
                chain.ChainPolicy.ExtraStore.AddRange(chainOfCertficates.ToArray());
            }
            if (TrustedCACerts.Count() > 0)
            {
                chain.ChainPolicy.ExtraStore.AddRange(TrustedCACerts.ToArray());
            }
            if (MicroCA.CertificateInfo.Certificate != null)
            {
                chain.ChainPolicy.ExtraStore.Add(MicroCA.CertificateInfo.Certificate);
            }
            return chain;
        }

        /// <summary>
        /// Chain policy for the IssuedByThisCA level. Only the supplied certificates and the
        /// MicroCA certificate are offered as issuers, unknown authorities are allowed, and the
        /// embedded CAs are left out. Acceptance then needs IgonreChainStatus to find the MicroCA
        /// certificate as the built chain's root. With no MicroCA certificate, an UntrustedRoot
        /// status is never ignored.
        /// </summary>
        public static X509Chain ThisCAChain(IEnumerable<X509Certificate2> chainOfCertficates)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority | X509VerificationFlags.IgnoreRootRevocationUnknown;

            if (chainOfCertficates != null)
            {
                chain.ChainPolicy.ExtraStore.AddRange(chainOfCertficates.ToArray());
            }

            if (MicroCA.CertificateInfo.Certificate != null)
            {
                chain.ChainPolicy.ExtraStore.Add(MicroCA.CertificateInfo.Certificate);
            }
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 3);
            return chain;
        }
        /// <summary>
        /// The default scheme is always the https constant from Uri.
        /// </summary>
        public static String DefaultProtocol
        {
            get { return Uri.UriSchemeHttps; }
        }

        /// <summary>
        /// Set connection encryption
        /// </summary>
        public static EncryptionEn EncryptConnection
        {
            get { return m_connectionEncryption; }
            set {
                m_connectionEncryption = value;
                // Besides storing the setting, the value is pushed into the SDK core through
                // ISecurityProperties: Required maps to one property value, and Optional or
                // Preferred to another. A failure there is only logged, and the stored setting is
                // kept.
                try
                {
                    ISecurityProperties SecurityCore = (ISecurityProperties)new CoreClass();
                    var encryption = 4;
                    if (value != EncryptionEn.Required)
                    {
                        encryption = 31;
                    }
                    SecurityCore.SecurityProperties = encryption;
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Error, "Error: "+ex.Message);
                } 
            }
        }

        /// <summary>
        /// Enable/disable seal checking
        /// </summary>
        public static Boolean SealCheckEnabled
        {
            get { return m_sealIntegrity; }
            set { m_sealIntegrity = value; }
        }


        /// <summary>
        /// Unknown is an alias of CanNotCheck, so the two compare equal.
        /// </summary>
        public enum SealIntegrity { CanNotCheck, Integral, Broken, Unknown = CanNotCheck }
       
        /// <summary>
        /// Returns at once. The comparison runs on a task from the factory, and the outcome, with
        /// an error message or null, arrives later through action; callers must not expect it
        /// before this returns.
        /// </summary>
        public static void CheckSealIntegrity(RcppDevice device, Action<SealIntegrity,String> action, bool sealSet)
        {
            TaskFactory.Instance.Factory.StartNew(()=> CheckSealIntegrityPrivate(device, action,sealSet));           
        }

        private static async void CheckSealIntegrityPrivate(RcppDevice device, Action<SealIntegrity, string> action, bool sealSet)
        {
            // A missing device, or one whose SWVersionInt is at or below 0x650, reports
            // CanNotCheck at once with no message.
            if ((device == null) || (device.SWVersionInt <= 0x650))
            {
                action?.Invoke(SealIntegrity.CanNotCheck,null);
                return;
            }                        
            SoftwareSeal seal = null;
            // The current seal is read from the device only when sealSet says one is present.
            // Otherwise seal stays null and only the backup side is examined.
            if (sealSet)
            {
                seal = new SoftwareSeal(device);
                await seal.GetSealStatus();
            }
            // Stays CanNotCheck when no backup holds data for this device.
            SealIntegrity result = SealIntegrity.CanNotCheck;
            string error = null;

            // Only the first backup that contains the device decides the result, because every
            // branch inside breaks out. With sealSet false, a seal recorded in that backup gives
            // Broken, and no recorded seal leaves CanNotCheck. With sealSet true, a backup without
            // a seal also leaves CanNotCheck.
            foreach (var backup in BackupData.BackupsByFile.Select(x => x.Value).Where(x => x != null))
            {
                DeviceBackupData deviceData = null;
                if (backup.TryGetByDevice(device, out deviceData))
                {
                    
                    if (!sealSet)
                    {
                        if (deviceData.HasSeal)
                        {
                            result = SealIntegrity.Broken;
                            error = string.Format(tr("Seal from {0} stored in backup from {1} is no more set!"), deviceData.SealSetTimestamp, backup.DateTime);
                        }
                        break;
                    }
                    else
                    {
                        if (!deviceData.HasSeal)
                        {
                            break;
                        }
                        result = SealIntegrity.Broken;
                        // The seal counts as intact only when both the set time, converted by
                        // DeviceBackupData.GetSealTime into the backup's form, and the random
                        // value match. For example, equal times but a different random value gives
                        // Broken with the mismatch message.
                        if (deviceData.SealSetTimestamp==DeviceBackupData.GetSealTime(seal.SealData.SealSetTimestamp) && 
                            deviceData.SealRandom == seal.SealData.SealRandom)
                        {
                            result = SealIntegrity.Integral;
                            break;
                        }
                        else
                        {
                            error = String.Format(tr("Seal from {0} stored in backup from {1} is not the same as current one!"), deviceData.SealSetTimestamp, backup.DateTime);
                            break;
                        }
                        
                    }
                }
            }
            // Called once per check; the error is still null for CanNotCheck and Integral.
            action.Invoke(result, error);
        }

        /// <summary>
        /// Get set password policy
        /// </summary>
        public static Boolean PasswordPolicy
        {
            get { return m_passwordPolicy; }
            set { m_passwordPolicy = value; }
        }

     
        /// <summary>
        /// Get set server certificate authentication
        /// </summary>
        public static X509CertificateVerification CertificateVerificationLevel
        {
            get { return m_authenticateCertificate; }
            set { m_authenticateCertificate = value;
                // Assigning the level also marks the settings as loaded, so CalculateTrustLevel
                // will not run Init afterwards and overwrite it.
                initialized = true; 
            }
        }

        /// <summary>
        /// Translated label for the current verification level; values outside the enum fall to
        /// Unknown.
        /// </summary>
        public static String CertVerificationLevel
        {
            get {
                switch (CertificateVerificationLevel)
                {
                    case X509CertificateVerification.None:
                        return tr("No validation");
                    case X509CertificateVerification.Valid:
                        return tr("Valid");
                    case X509CertificateVerification.IssuedByThisCA:
                        return tr("Issued by this CA");
                    case X509CertificateVerification.Trusted:
                        return tr("Trusted");
                    default:
                        return tr("Unknown");
                }
            }
        }

        /// <summary>
        /// Ordered from weakest to strongest requirement. Init converts the stored integer setting
        /// straight into this enum, so 0 is Optional and 2 is Required.
        /// </summary>
        public enum EncryptionEn
        {
            Optional,
            Preferred,
            Required
        };


        /// <summary>
        /// Ordered: a status at or above Success (PassedUnsafe, CompleteOK) lets the connection
        /// pass, Warning with a note about the missing encryption.
        /// </summary>
        public enum ConnectionReqStatus { Unknown=0, Failed, Success, Warning, PassedUnsafe = Success, CompleteOK = Success };
        /// <summary>
        /// True if encryption based on the protocol passes current settings configured
        /// </summary>
        /// <param name="protocol">Protocol</param>
        /// <returns></returns>
        public static ConnectionReqStatus EncryptionPassed(String protocol)
        {
            // The scheme comparison ignores case, so "HTTPS" also passes. A secure scheme succeeds
            // whatever the encryption setting.
            bool secureProtocol = String.Compare(protocol,Uri.UriSchemeHttps, true)==0;
            if (secureProtocol)
            {
                return ConnectionReqStatus.Success;
            }
            // For a plain scheme the setting decides: Required fails, Preferred warns, Optional
            // succeeds. Unknown comes back only for a value outside the enum.
            switch (EncryptConnection)
            {
                case EncryptionEn.Required:
                    return ConnectionReqStatus.Failed;
                case EncryptionEn.Preferred:
                    return ConnectionReqStatus.Warning;
                case EncryptionEn.Optional:
                    return ConnectionReqStatus.Success;
            }
            return ConnectionReqStatus.Unknown;
        }
 

        /// <summary>
        /// Evaluates a device from its stored TLS data. The first server certificate is the leaf
        /// and the whole list is the chain, and the name check is rerun against the device's IP
        /// address, host and domain name. device.TLS may be null, but device.URL is dereferenced
        /// and must be set.
        /// </summary>
        public static ConnectionReqStatus EncryptionPassed(IDevice device)
        {
            X509Certificate2 cert = null;         
            var chain = new List<X509Certificate2>();
            bool trustException = false;
            if (device.TLS != null && device.TLS.ServerCertificate.Count()>0)
            {
                cert = device.TLS.ServerCertificate.FirstOrDefault();
                chain.AddRange(device.TLS.ServerCertificate);
                bool certChanged;
                trustException = device.TLS.TrustException(out certChanged);
            }
            // Under Required, a device with a defined status, no trust result and a non-https URL
            // fails here, before the general rules run.
            if ((EncryptConnection == EncryptionEn.Required)&& 
                (device.TrustLevel == TrustLevel.Unknown) && 
                (device.Status != DeviceStatus.Undefined) &&
                (device.URL.Protocol != Uri.UriSchemeHttps)){
                return ConnectionReqStatus.Failed;
            }
            // The trust-exception flag comes from the device's stored exception, not from a new
            // validation, so no prompt can appear on this path.
            return EncryptionPassed(device.TrustLevel, trustException, device.URL.URL, cert, chain, GetSslPolicyErrors(cert, device.URL.IpAddress, device.URL.Host, device.URL.DomainName));
        }

        /// <summary>
        /// True if encryption passes current settings configured
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <param name="tls"></param>
        /// <param name="trustLevel"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static ConnectionReqStatus EncryptionPassed(String urlString, X509Certificate2 cert, IEnumerable<X509Certificate2> chain, SslPolicyErrors sslPolicyErrors, ITLS tls, out TrustLevel trustLevel, out String error)
        {
            // Validates with the host's default policy, which for strict-mode hosts allows a
            // prompt, and then maps the trust level to a connection status.
            bool certChanged;
            bool _;
            // The local named _ receives askUser from DefaultValidationSettings and is passed on
            // as the askUser argument. certChanged receives the trust-exception output of the
            // validation and is then passed as the trustException argument.
            trustLevel = ValidateRemoteCertificate(DefaultValidationSettings(urlString,out _), _, urlString, cert, chain, sslPolicyErrors,tls, out error, out certChanged);
            return EncryptionPassed(trustLevel, certChanged, urlString, cert, chain, sslPolicyErrors);
        }

        /// <summary>
        /// Decision table by EncryptConnection. Required: Unknown trust gives Unknown for an https
        /// URL and Failed otherwise; a missing certificate or any level other than Trusted fails;
        /// Trusted warns when it rests on a user exception and succeeds otherwise. Preferred:
        /// anything short of a certificate trusted without an exception warns. Optional: always
        /// Success.
        /// </summary>
        private static ConnectionReqStatus EncryptionPassed(TrustLevel trustLevel, bool trustException, String urlString, X509Certificate2 cert, IEnumerable<X509Certificate2> chain, SslPolicyErrors sslPolicyErrors)
        {          
            Boolean certAvailable = cert != null;           
            switch (EncryptConnection)
            {
                case EncryptionEn.Required:
                    if (trustLevel == TrustLevel.Unknown) // No cert availible
                    {
                        // This prefix test is case-sensitive, unlike the protocol comparison in
                        // the string overload.
                        if (urlString.StartsWith(Uri.UriSchemeHttps))
                        {
                            return ConnectionReqStatus.Unknown;
                        }
                        return ConnectionReqStatus.Failed;                       
                    }
                    else
                    if ((!certAvailable || (trustLevel!=TrustLevel.Trusted)))
                    {
                        return ConnectionReqStatus.Failed;
                    }
                    if (trustLevel == TrustLevel.Trusted)
                    {
                        if (trustException)
                        {
                            return ConnectionReqStatus.Warning;
                        }
                        return ConnectionReqStatus.Success;
                    }  
                    break;
                case EncryptionEn.Preferred:
                    if ((!certAvailable || trustLevel != TrustLevel.Trusted) || trustException)
                    {
                        return ConnectionReqStatus.Warning;
                    }
                    if (trustLevel == TrustLevel.Trusted)
                    {
                        return ConnectionReqStatus.Success;
                    }
                    break;
                case EncryptionEn.Optional:
                    return ConnectionReqStatus.Success;                   
            }
            return ConnectionReqStatus.Unknown;
        }
        /// <summary>
        /// True if encryption passes current settings configured
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {

            // The signature fits the HttpClientHandler server certificate callback, where sender
            // is the HttpRequestMessage. The chain elements built by the framework are collected
            // into a list so the shared validation can work on them.
            var chainItems = new List<X509Certificate2>();
            foreach (var item in chain.ChainElements)
            {
                chainItems.Add(item.Certificate);
            }
            // We need to copy it anyway since it will not exist once we left the scope
            X509Certificate2 cert=new X509Certificate2(certificate);
            // Without an HttpRequestMessage, the url stays empty, askUser false and the level
            // None. Unless a stored exception applies first, CalculateTrustLevel then reports any
            // present certificate as Trusted.
            var askUser = false;
            var validationSettings = X509CertificateVerification.None;
            var url = string.Empty;
            if (sender is HttpRequestMessage)
            {
                var message = sender as HttpRequestMessage;
                url = message.RequestUri.Scheme + "://" + message.RequestUri.Authority;
                validationSettings = DefaultValidationSettings(url, out askUser);
            }
            // No TLS record is passed, so the validation looks up the device from the URL itself.
            var _ = ValidateRemoteCertificate(validationSettings, askUser, url, cert, chainItems, sslPolicyErrors, null, out var error, out var trustException);

            // if the certificate is trusted or the user clicked ok in AddCerificateException then return true
            if (trustException || _ == TrustLevel.Trusted)
            {
                return true;
            }
           
          // Otherwise the platform's verdict decides: a certificate not trusted by this policy is
          // still accepted when the platform reported no policy errors.
          return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// True if encryption passes current settings configured
        /// </summary>
        /// <param name="deviceList">Device list</param>
        /// <returns></returns>
        public static bool EncryptionPassed(System.Collections.ArrayList deviceList)
        {
            // Only Required can reject the list. A single non-https device makes the whole list
            // fail, and an empty list passes.
            if (EncryptConnection != EncryptionEn.Required)
            {
                return true;
            }
           
            foreach (IDevice device in deviceList)
            {                
                if (device.URL.Protocol != Uri.UriSchemeHttps)
                {
                    return false;
                }
            }
            return true;
        }       
     

        /// <summary>
        /// The root is the last element of the built chain. The result is true only when the root
        /// matches caCert by thumbprint and Equals; an unbuilt or empty chain gives false.
        /// </summary>
        public static bool RootMatching(X509Chain chain, X509Certificate2 caCert)
        {
            if (caCert == null || chain == null || chain.ChainElements.Count == 0)
            {
                return false;
            }

            var rootCertElement = chain.ChainElements[chain.ChainElements.Count - 1];
            return ContainsCert(new List<X509Certificate2>() { rootCertElement.Certificate }, caCert);
        }

        /// <summary>
        /// Validates root certificates
        /// </summary>
        /// <param name="chain"></param>
        /// <param name="caCert"></param>
        /// <returns></returns>
        public static bool AnyCaCertMatching(X509Chain chain, X509Certificate2 caCert)
        {
            // Needs at least two elements, because the first one, the end certificate, is skipped.
            // Any issuer above it, intermediate or root, that matches caCert gives true.
            if (caCert == null || chain == null || chain.ChainElements.Count <= 1)
            {
                return false;
            }

            var rootCertElements = chain.ChainElements.Cast<X509ChainElement>().Skip(1);
            var rootCerts = rootCertElements.Where(c => c != null && c.Certificate != null).Select(c => c.Certificate);
            return ContainsCert(rootCerts, caCert);
        }

        /// <summary>
        /// Picks the chain builder for the level. None has no case and returns null, so
        /// CalculateTrustLevel builds no chain at that level.
        /// </summary>
        private static X509Chain GetChain(IEnumerable<X509Certificate2> chainElements, X509CertificateVerification certificateVerificationLevel)
        {
            X509Chain chain = null;
            switch (certificateVerificationLevel)
            {
                case X509CertificateVerification.Valid:
                    chain = AnyChain(chainElements);
                    break;
                case X509CertificateVerification.Trusted:
                    chain = TrustedChain(chainElements);
                    break;
                case X509CertificateVerification.IssuedByThisCA:
                    chain = ThisCAChain(chainElements);
                    break;
            }
            return chain;
        }
        
        // Based on: RFC 2818, RFC 6125
        /// <summary>
        /// Check if a host matches a given name in a certificate.
        /// </summary>
        /// <param name="certName">The certificate name to check against.</param>
        /// <param name="urls">The target host names to check for validity.</param>
        /// <returns><c>true</c> if the name matches, <c>false</c> otherwise.</returns>
        public static bool IsHostMatching(string certName, params string[] urls)
        {
            if (string.IsNullOrEmpty(certName))
            {
                return false;
            }
            // A "*" is honored in any label position, not only the first. Null or empty urls are
            // skipped, and the first url that matches ends the search.
            string[] nameComponents = certName.Split(".".ToCharArray());
            foreach (string url in urls)
            {
                if (string.IsNullOrEmpty(url)) continue;

                string[] hostComponents = url.Split(".".ToCharArray());
                if (hostComponents.Length != nameComponents.Length) continue;

                bool match = true;
                for (int j = 0; j < hostComponents.Length; j++)
                {
                    // A "*" label matches any host label
                    // Ignore case to match that of Firefox and Chrome
                    if (nameComponents[j] != "*" && !nameComponents[j].Equals(hostComponents[j], StringComparison.OrdinalIgnoreCase))
                    {
                        match = false;
                        break;
                    }
                }
                // return true for this certificate, do not check next certificate if certName matches host
                if (match)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Get the alternative and and general name extension and return the extracted names.
        /// </summary>
        /// <param name="stream"></param>
        private static List<string> FindExtension(Asn1Stream stream)
        {
            // Walks DER-encoded data recursively and returns the first list of names found, or
            // null. Sequences (0x30), sets (0x31) and bit strings (0x03) are descended into.
            // Context-specific tags (high bit set) are read as GeneralName entries, where tag
            // number 2 is a dNSName read as UTF-8 text and 7 is an iPAddress turned into address
            // text. Other elements are skipped.
            List<string> names = null;
            while (!stream.Empty && !stream.EOF)
            {
                int ty = stream.ReadTag();
                if (ty == 0x30)
                {
                    names = FindExtension(stream.ReadSequence());
                    if (names != null)
                    {
                        return names;
                    }
                }
                if (ty == 0x3) // bit_string
                {
                    names = FindExtension(new Asn1Stream(stream.ReadTagRaw(ty)));
                    if (names != null)
                    {
                        return names;
                    }
                }
                else if (ty == 0x31)
                {
                    // A set whose content cannot be read ends this call with null.
                    byte[] arr = stream.ReadTagRaw(0x31);
                    if (arr == null)
                    {
                        return null;
                    }
                    names = FindExtension(new Asn1Stream(arr));
                    if (names != null)
                    {
                        return names;
                    }
                }
                else if ((ty & 0x80) == 0x80) // [..]
                {
                    byte[] arr = stream.ReadTagRaw(ty);
                    if (names == null)
                    {
                        names = new List<string>();
                    }
                    try
                    {
                        // Only the tag number in the low four bits is used; other GeneralName
                        // kinds are read and dropped. An address of the wrong byte length makes
                        // IPAddress throw, and the empty catch skips that entry.
                        switch (ty & 0xf)
                        {
                            case 2:
                                names.Add(Encoding.UTF8.GetString(arr));
                                break;
                            case 7:
                                names.Add((new System.Net.IPAddress(arr)).ToString());
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    stream.SkipAny();
                }
            }
            return names;
        }

        /// <summary>
        /// Name forms read from the certificate for host matching: DNS from the alternative names,
        /// DNS name, simple name and URL name. Each gives one string, and an empty result never
        /// matches.
        /// </summary>
        static X509NameType[] names = new X509NameType[] { X509NameType.DnsFromAlternativeName, X509NameType.DnsName, X509NameType.SimpleName, X509NameType.UrlName };

        /// <summary>
        /// Gets SSL Policy errros.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static SslPolicyErrors GetSslPolicyErrors(X509Certificate2 certificate, params string[] urls)
        {
            SslPolicyErrors sslPolicyErrors = SslPolicyErrors.None;
            if (certificate == null)
            {
                sslPolicyErrors = SslPolicyErrors.RemoteCertificateNotAvailable;
            }
            else
            {
                
                List<string> certNames = names.Select(n => certificate.GetNameInfo(n, false)).ToList();
                if (certificate.Extensions != null)
                {

                    // The extension whose OID equals CryptoConstants.SanOid is parsed by
                    // FindExtension, so every DNS name and IP address entry in it also becomes a
                    // candidate.
                    var nameExtension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid.Value.Equals(CryptoConstants.SanOid));
                    if (nameExtension != null)
                    {
                        // Name extension needs to parsed manually (unfortunately):
                        List<string> nameExtensionNames = FindExtension(new Asn1Stream(nameExtension.RawData));

                        // Add the names to the list of candidate names
                        if (nameExtensionNames != null)
                        {
                            certNames.AddRange(nameExtensionNames);
                        }

                    }
                }
                                                           
                
                if (!certNames.Any(n => IsHostMatching(n, urls)))
                {
                    sslPolicyErrors = SslPolicyErrors.RemoteCertificateNameMismatch;
                }
            }
            return sslPolicyErrors;
        }

        /// <summary>
        /// Validate certificate
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public static ValidationResult ValidateStrictMode(String url, X509Certificate2 cert, IEnumerable<X509Certificate2> chain, SslPolicyErrors sslPolicyErrors, ITLS tls)
        {
            // Forces the Trusted level and allows a prompt, whatever level is configured.
            // TrustException tells whether acceptance rests on a stored or newly added user
            // exception.
            var result = ValidateRemoteCertificate(X509CertificateVerification.Trusted, true, url, cert, chain, sslPolicyErrors, tls, out String error, out bool askUser);
            return new ValidationResult { Trust = result,  ErrorMessage = error, TrustException = askUser };
        }

       /// <summary>
       /// We are not using FQDN policy  but we are getting Trust level. This is also used when just getting the server certificates.
       /// </summary>
       /// <param name="url">Url to validate agains</param>
       /// <param name="cert">Server certificate to validate</param>
       /// <param name="chain">Server certificate chain</param>
       /// <param name="sslPolicyErrors">Policy errors</param>
       /// <param name="tls">Tls structure of the device where certificate trust data is read/writen</param>
       /// <returns></returns>
        public static ValidationResult ValidateRemoteCertificate(String url, X509Certificate2 cert, IEnumerable<X509Certificate2> chain, SslPolicyErrors sslPolicyErrors, ITLS tls)
        {
            // Uses the configured level, unless the URL's host is in the strict list; that raises
            // the level to Trusted and allows a prompt.
            var trustLevel = ValidateRemoteCertificate(DefaultValidationSettings(url, out bool askUser), askUser, url, cert, chain, sslPolicyErrors,tls, out string error, out bool trustException);
            return new ValidationResult { Trust = trustLevel, ErrorMessage = error, TrustException = trustException };
        }

        /// <summary>
        /// Depending on our own internal backend some URLs can have special treatment
        /// </summary>
        /// <param name="url"></param>
        /// <param name="askUser"></param>
        /// <returns></returns> 
        private static X509CertificateVerification DefaultValidationSettings(string url, out bool askUser)
        {
            // Example: with the pattern "*.example.org", host "cam.example.org" ends with
            // "example.org" and gets Trusted with askUser true. Host "example.org" also ends with
            // it and matches, while "cam.example.net" keeps the configured level.
            X509CertificateVerification result = CertificateVerificationLevel;
            var parsedURL = new Url(url);
            askUser = false;
            if (HostsWithStrictValidation.Any(x=> (x.StartsWith("*.") && parsedURL.Host.EndsWith(x.Substring(2))) || parsedURL.Host==x))
            {
                result = X509CertificateVerification.Trusted;
                askUser = true;
            }

            return result;
        }
        

        /// <summary>
        /// Validates the server certificate.
        /// Certificates trusted by a user exception are accepted first, then the built in trusted
        /// certificates (only when askUser is set), and otherwise the trust level is calculated
        /// against the given verification level. If the certificate is not trusted and askUser is set,
        /// the user is asked to add a trust exception.
        /// </summary>
        /// <param name="askUser"></param>
        /// <param name="url"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private static TrustLevel ValidateRemoteCertificate(X509CertificateVerification certificateVerificationLevel,Boolean askUser, String url, X509Certificate2 cert, IEnumerable<X509Certificate2> chain, SslPolicyErrors sslPolicyErrors, ITLS tls, out String error, out bool trustException)
        {
            // The outputs start cleared, so every early return below leaves no error and no
            // exception flag unless one is set.
            error = null;
            trustException = false;
            TrustLevel result = TrustLevel.Unknown;
            // Builds the candidate list with the server certificate first, then the chain members
            // whose thumbprint is not already present, so a chain that repeats the leaf does not
            // list it twice.
            var certs = new List<X509Certificate2>(); 
            if (cert != null)
            {
                certs.Add(cert);
            }
            if (chain != null)
            {
                foreach (var item in chain)
                {
                    bool exists = false;
                    foreach (var certificate in certs)
                    {
                        if (certificate.Thumbprint.SequenceEqual(item.Thumbprint))
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        certs.Add(item);
                    }
                }
            }

            // Null when neither a certificate nor a chain was given.
            var serverCert = certs.FirstOrDefault();
            // Create url object
            var urlObj = new Url(url);

            // Get the device by the url
            if (tls == null)
            {
                // Lookup order when no TLS record is supplied: by URL id, then by IP address, then
                // by domain name if the host is valid. The TLS record of the first device found is
                // taken.
                var device = DeviceManager.GetDeviceByUrlID(urlObj.ID);
                if (device == null)
                {
                    device = DeviceManager.GetDeviceByIpAddress(urlObj.IpAddress);
                }
                if (device == null)
                {
                    if (urlObj.IsValidHost)
                    {
                        device = DeviceManager.GetDeviceByDomainName(urlObj.Host);
                    }
                }
                if (device != null)
                {
                    tls = device.TLS;
                }
            }
           
            // Check if it is cert that has been taken to execption list manualy by user
            if (IsTrustedByException(certs, urlObj.ID, out bool certChanged))
            {              
                // A stored exception is matched by the leaf's public key under urlObj.ID and takes
                // precedence over every policy check.
                trustException = true;
                return TrustLevel.Trusted;
            }
            else if (askUser && ContainsCert(TrustedCerts, serverCert))
            {
                // Embedded non-CA certificates count only when prompting is allowed; with askUser
                // false they are passed over and normal validation runs.
                return TrustLevel.Trusted;
            }


            // Check the remote cert against its certificate policy
            CalculateTrustLevel(certificateVerificationLevel, certs, sslPolicyErrors, out var certCollection, out result, out error);

            // we do not have a trust level or the requested trust level and askUser is true
            if (askUser && result == TrustLevel.NotTrusted && AddCerificateException(certs, urlObj.ID))
            {
                // The prompt is offered only for NotTrusted; Unknown and NoCertificate are
                // returned as they are. Accepting it stores the exception, and the result becomes
                // Trusted with trustException set.
                trustException = true;
                return TrustLevel.Trusted;
            }
            return result;
        }

        /// <summary>
        /// Matches by thumbprint first and then by Equals. A CryptographicException from one
        /// certificate is logged and that item skipped. Empty input or a null cert gives false.
        /// </summary>
        public static bool ContainsCert(IEnumerable<X509Certificate2> certs, X509Certificate2 cert)
        {
            if (certs.Count() == 0 || cert == null)
            {
                return false;
            }

            foreach (var item in certs)
            {
                try
                {
                    if (item.Thumbprint != cert.Thumbprint)
                    {
                        continue;
                    }
                    
                    if (cert.Equals(item))
                    {
                        return true;
                    }
                }
                catch (CryptographicException e)
                {
                    CmLog.Log(LoggingType.Error, "ValidateRemoteCertificate :" + e.Message);
                }
            }

            return false;
        }
        /// <summary>
        /// Calculates the trust level of a certificate chain in the background and reports the result.
        /// </summary>
        /// <param name="chainOfCerts">Server certificate followed by its chain.</param>
        /// <param name="sslPolicyErrors">Policy errors</param>
        /// <param name="onValidated">Called with the certificates, the trust level and the error message.</param>
        /// <returns></returns>
        public static void CalculateTrustLevel(IEnumerable<X509Certificate2> chainOfCerts, SslPolicyErrors sslPolicyErrors, Action<X509Certificate2Collection, TrustLevel, String>  onValidated,IDevice device=null)
        {
            
            // Runs the same calculation as the validator at the configured level, but without
            // exceptions, embedded leaf certificates or prompts, and hands the result to
            // onValidated on the task. A null callback discards the result.
            TaskFactory.Instance.Factory.StartNew(() =>
            {
                CalculateTrustLevel(CertificateVerificationLevel, chainOfCerts, sslPolicyErrors, out var certCollection, out var result, out var errorMessage);
                onValidated?.Invoke(certCollection, result, errorMessage);
            });
        }

        /// <summary>
        /// The first non-null certificate is the server certificate and the rest are its chain.
        /// certCollection always returns every non-null certificate given.
        /// </summary>
        private static void CalculateTrustLevel(X509CertificateVerification certificateVerificationLevel, IEnumerable<X509Certificate2> chainOfCerts, SslPolicyErrors sslPolicyErrors, out X509Certificate2Collection certCollection, out TrustLevel result, out String errorMessage)
        {
            List<X509Certificate2> certs = chainOfCerts.Where(c=> c!=null).ToList();
            certCollection = new X509Certificate2Collection(certs.ToArray());
            result = TrustLevel.NoCertificate;
            errorMessage = null;
            // Empty input gives NoCertificate with the missing-certificate message. Input holding
            // only nulls gets past this check and ends in the NoCertificate branch further down
            // with the StatusTrustLevel text.
            if (chainOfCerts.Count() == 0)
            {
                errorMessage = tr("Missing certificate");
                return;
            }
            // Lazy settings load. Once any code has set CertificateVerificationLevel, Init is no
            // longer run from here.
            if (!initialized)
            {
                Init();
            }
            StringBuilder msg = new StringBuilder();
            //Check if we have any certificates          
            if (certs.Count() > 0)
            {
                // Starting at NotTrusted means a chain that is never built, as after a name
                // mismatch, leaves the result NotTrusted.
                result = TrustLevel.NotTrusted;
                var serverCert = certs.First();       
                var chain = (X509Chain)null;
                // Example at the Trusted level with [server, intermediate]: TrustedChain gets the
                // intermediate plus the embedded CAs. If the chain ends at an embedded CA, its
                // UntrustedRoot status is ignored and the result is Trusted. At None there is no
                // chain, and the step below makes the result Trusted.
                chain = GetChain(certs.Skip(1), certificateVerificationLevel);


                if (certificateVerificationLevel == X509CertificateVerification.None)
                {
                    result = TrustLevel.Trusted;
                }
                else
                {
                    // A name mismatch is forgiven only when the server certificate chains to an
                    // embedded CA. For example, a device reached by an IP address missing from its
                    // certificate still passes if that certificate was issued under an embedded
                    // CA.
                    var mismatch = sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch);
                    // Ignore mismatch if the server certificate chains up to one of the trusted root certificates
                    if (mismatch && chain != null && IsIssuedByTrustedCA(chain, serverCert))
                    {
                        mismatch = false;
                    }
                    
                    // if mismatch in sslstream then the certificates is not trusted
                    if (mismatch)
                    {
                        result = TrustLevel.NotTrusted;
                        msg.Append(tr("Remote certificate name mismatch"));
                        // Dropping the chain skips the build below, so the mismatch message is the
                        // only error reported.
                        chain = null;
                    }
                }

                if (chain!=null)
                {
                    var buildResult = false;
                    try
                    {
                        // Build's return value is not what decides; the result comes from the
                        // filtered ChainStatus list. An exception from Build is swallowed, and the
                        // status list is read anyway.
                        buildResult = chain.Build(serverCert);
                    } catch
                    {
                    }

                    // IgonreChainStatus removes the statuses the current level tolerates; nothing
                    // left means Trusted.
                    var errorStatus = from X509ChainStatus x in chain.ChainStatus where !IgonreChainStatus(chain, certificateVerificationLevel, x) select x ;

                    if (errorStatus.Count() == 0)
                    {
                        result = TrustLevel.Trusted;
                    }
                    else
                    {
                        foreach (var item in errorStatus)
                        {
                            if (msg.Length > 0)
                            {
                                msg.Append("\r\n");
                            }
                            // At IssuedByThisCA, an untrusted root means the chain does not end at
                            // the MicroCA certificate, so a specific message replaces the
                            // framework text.
                            if ((item.Status == X509ChainStatusFlags.UntrustedRoot) && certificateVerificationLevel == X509CertificateVerification.IssuedByThisCA)
                            {
                                msg.Append(tr("Certificate has not been issued by current MicroCA."));
                            }
                            else
                            {
                                msg.Append(item.StatusInformation);
                            }
                        }
                    }

                }
            }
            else
            {
                result = TrustLevel.NoCertificate;
                msg.Append(StatusTrustLevel[TrustLevel.NoCertificate]);
            }

            // Messages are joined with CRLF. errorMessage stays null when nothing was appended,
            // which includes every Trusted result.
            if (msg.Length > 0)
            {
                errorMessage = msg.ToString();
            }
        }

        /// <summary>
        /// Builds the chain for cert, replacing any earlier build on the same object, and checks
        /// whether its root equals one of the embedded CA certificates. An exception during the
        /// build counts as not issued.
        /// </summary>
        private static bool IsIssuedByTrustedCA(X509Chain chain, X509Certificate2 cert)
        {
            try
            {
                chain.Build(cert);
            }
            catch
            {
                return false;
            }
            return TrustedCACerts.Any(c => RootMatching(chain, c));
        }

        /// <summary>
        /// Returns true for statuses that do not count as errors at the given level. Cached-only
        /// revocation checking can leave RevocationStatusUnknown or OfflineRevocation, and both are
        /// always tolerated.
        /// </summary>
        private static bool IgonreChainStatus(X509Chain chain, X509CertificateVerification certificateVerificationLevel, X509ChainStatus status)
        {
            // Ignore all good statuses
            if (status.Status == X509ChainStatusFlags.NoError)
            {
                return true;
            }
            // Ignore revocation check
            else 
            if (status.Status == X509ChainStatusFlags.RevocationStatusUnknown)
            {
                return true;
            }
            else 
            if (status.Status == X509ChainStatusFlags.OfflineRevocation)
            {
                return true;
            }
            else 
            if (status.Status == X509ChainStatusFlags.UntrustedRoot)
            {
                // Ignore Untrusted root if we are validating against our own CA
                if (certificateVerificationLevel == X509CertificateVerification.IssuedByThisCA)
                {
                    // Here the root must be exactly the MicroCA certificate. With no MicroCA
                    // certificate, RootMatching returns false and the status stays an error.
                    return RootMatching(chain, MicroCA.CertificateInfo.Certificate);
                } else if (certificateVerificationLevel <  X509CertificateVerification.Trusted)
                    {
                        // The enum order None, Valid, Trusted, IssuedByThisCA makes this branch
                        // cover None and Valid, where any root is accepted.
                        return true;
                    } else
                    if (TrustedCACerts.Count() > 0)
                    {
                        // At Trusted, an untrusted root passes only when it is an embedded CA
                        // certificate. With no embedded CAs it always counts as an error.
                        if (TrustedCACerts.Any(c => RootMatching(chain,c)))
                        {
                            return true;
                        }
                    }
                
                return false;
            }
            else if ((certificateVerificationLevel == X509CertificateVerification.Valid) && (status.Status == X509ChainStatusFlags.PartialChain))
            {
                // At Valid, an incomplete chain with a missing issuer is also tolerated; every
                // other status is an error.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns trust warning 
        /// </summary>
        /// <param name="device">Device used to query the information</param>
        /// <returns>Warning text or null</returns>
        public static String GetTrustWarning(IDevice device, bool trustByExeption, bool certChanged)
        {
            // No warning for a device that is undefined or already shows an error.
            if (device.Status==DeviceStatus.Undefined)
            {
                return null;
            }
            if (!String.IsNullOrEmpty(device.Error))
            {
                return null;
            }
            // A trusted device warns only when its trust rests on a user exception.
            if (device.TrustLevel == CMSecurity.TrustLevel.Trusted)
            {
                return trustByExeption ? tr("Security exception found - insecure connection possible.") : null;
            }

           
            // Untrusted devices warn only under Preferred, and then only for a plain URL or a
            // missing certificate; a NotTrusted certificate over https gives no warning here.
            // Example: Preferred with an http URL returns NotSecureConnection.
            if (EncryptConnection != EncryptionEn.Preferred) 
            {
                return null;
            }
        
            if ((device.URL.Protocol != Uri.UriSchemeHttps) || (device.TrustLevel == TrustLevel.NoCertificate))
            {
                return NotSecureConnection;
            }
            return null;
        }

        /// <summary>
        /// Returns trust warning 
        /// </summary>
        /// <param name="device">Device used to query the information</param>
        /// <returns>Warning text or null</returns>
        public static String GetTrustWarning(IDevice device)
        {

           // Reads the stored exception state from the device's TLS record, which is dereferenced
           // and must not be null.
           bool exception = device.TLS.TrustException(out bool certChanged);
            return GetTrustWarning(device, exception, certChanged);
        }

        /// <summary>
        /// Shows server certificate chain in the system UI
        /// </summary>
        /// <param name="cert"></param>
        public static void ShowCertificate(X509Certificate2 cert, IntPtr hwndParent)
        {    
            if (cert==null)
            {
                return;
            }
            // Wraps the single certificate so it goes through the collection path and then the
            // chain-display path.
            X509Certificate2Collection certificateCollection = new X509Certificate2Collection();
            certificateCollection.Add(cert);
            ShowCertificate(certificateCollection, hwndParent); 
        }

        public static void ShowClinetCerts(IEnumerable<IDevice> devices, IntPtr hwndParent)
        {
            foreach (var device in devices)
            {
                // Null devices or TLS records pass null, and the display overloads return without
                // showing anything.
                ShowCertificate(device?.TLS?.ClientCertificate, hwndParent);
            }
        }
        public static void ShowServerCerts(IEnumerable<IDevice> devices, IntPtr hwndParent)
        {
            foreach (var device in devices)
            {
                ShowCertificate(device?.TLS?.ServerCertificate, hwndParent);
            }
        }


        /// <summary>
        /// The first certificate is the one displayed; the rest are its chain.
        /// </summary>
        public static void ShowCertificate(IEnumerable<X509Certificate2> certs, IntPtr hwndParent)
        {
            if ((certs==null)||(certs.Count()==0))
            {
                return;
            }

            X509Certificate2 cert = certs.First();

            try
            {
                X509Chain ch = CMSecurity.AnyChain(certs);
                ch.Build(cert);

                // While the system dialog is open, the extra chain certificates sit in the current
                // user's personal store so the dialog can show the full path. Only the ones added
                // here are removed again in finally. Any failure, including opening the store, is
                // swallowed and nothing is shown.
                X509Store st = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                st.Open(OpenFlags.ReadWrite);
                try
                {
                    List<X509Certificate2> validated = new List<X509Certificate2>();
                    try
                    {
                        foreach (X509Certificate2 c in certs.Skip(1))
                        {
                            if (!st.Certificates.Contains(c))
                            {
                                st.Add(c);
                                validated.Add(c);
                            }
                        }
                        X509Certificate2UI.DisplayCertificate(cert);
                    }
                    finally
                    {
                        validated.ForEach(c => st.Remove(c));
                    }
                }
                finally
                {
                    st.Close();
                }
            }
            catch (Exception)
            { 
            }
        }

        public static void ShowCertificate(X509Certificate2Collection chainOfCerts, IntPtr hwndParent)
        {
            if (chainOfCerts == null)
            {
                return;
            }
            // Converts the collection to a list for the enumerable overload; a null collection
            // shows nothing.
            ShowCertificate(new List<X509Certificate2>(chainOfCerts.Cast<X509Certificate2>()), hwndParent);
        }

        /********************************
         * Trust exceptions
         ********************************/
        public static string CertificateChangedWarning = tr("Existing trust exeption is not matching current certificate.");
        /// <summary>
        /// These messages are translated once, when the type is initialized.
        /// </summary>
        public static string NotSecureConnection = tr("Connection to this device is not secure.");
        public static string CertificateTrustIssue = tr("The certificate is not trusted.");
        /// <summary>
        /// s_trustedHostLock guards s_trustedHosts, the in-memory copy of the known-hosts file. It
        /// is keyed by URL id and holds the raw public key of the accepted certificate.
        /// </summary>
        static object s_trustedHostLock = new object();
        static Dictionary<String, Byte[]> s_trustedHosts = null;

        /// <summary>
        /// Loads the known-hosts file on the first call; later calls use the cached map. A cert is
        /// trusted only when the entry for urlID holds exactly its public key; a different key
        /// returns false and sets certChanged. Example: an entry saved for a device whose
        /// certificate was later replaced gives false with certChanged true.
        /// </summary>
        public static bool IsTrustedByException(IEnumerable<X509Certificate2> certs, String urlID, out bool certChanged)
        {         
            certChanged = false;
            lock (s_trustedHostLock)
            {
                if (s_trustedHosts == null)
                {
                    s_trustedHosts = new Dictionary<String, Byte[]>();
                    try
                    {
                        // Each line is "urlID base64key". Lines that do not split into exactly two
                        // words on single spaces, or that hold bad base64, are skipped, and a
                        // later line for the same id overrides an earlier one. A missing or
                        // unreadable file leaves the map empty.
                        if (File.Exists(Config.GetKnwonHostsPath()))
                        {
                            using (FileStream fileStream = File.OpenRead(Config.GetKnwonHostsPath()))
                            {
                                using (StreamReader sr = new StreamReader(fileStream, Encoding.UTF8, true, 0x2000))
                                {
                                    String line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        try
                                        {
                                            var words = line.Split(" ".ToCharArray());
                                            if (words.Length != 2)
                                            {
                                                continue;
                                            }
                                            byte[] raw = Convert.FromBase64String(words[1]);
                                            s_trustedHosts[words[0]] = raw;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // An empty map still counts as loaded, so the file is not read again.
                if ((certs.Count() == 0) || (s_trustedHosts.Count == 0))
                {
                    return false;
                }

                X509Certificate2 cert = certs.FirstOrDefault();

                if (cert == null)
                {
                    return false;
                }
                if (s_trustedHosts.TryGetValue(urlID, out var value))
                {
                    certChanged = !value.SequenceEqual(cert.PublicKey.EncodedKeyValue.RawData);
                    return !certChanged;
                }
                return false;
            }
        }

        /// <summary>
        /// Records the leaf's public key for urlID and rewrites the whole known-hosts file from the
        /// map. It needs IsTrustedByException to have created the map first, which the validation
        /// flow always does before any prompt.
        /// </summary>
        private static void AddTrustedByException(IEnumerable<X509Certificate2> certs, String urlID)
        {
            lock (s_trustedHostLock)
            {
                s_trustedHosts[urlID] = certs.FirstOrDefault().PublicKey.EncodedKeyValue.RawData;
                // StreamWriter overwrites the file, so every entry in memory is written back, one
                // per line, in the format the loader reads.
                using (StreamWriter fileStream = new StreamWriter(Config.GetKnwonHostsPath()))
                {
                    foreach (var item in s_trustedHosts)
                    {
                        fileStream.WriteLine(String.Format("{0} {1}",item.Key, Convert.ToBase64String(item.Value)));
                    }
                }
            }
        }

        /// <summary>
        /// Asks the user whether to trust the leaf for urlID and stores a yes. Calls from other
        /// threads are marshalled to the main window's thread and block until the user answers. The
        /// boolean comes back as an object and is compared through its text.
        /// </summary>
        public static bool AddCerificateException(IEnumerable<X509Certificate2> certs, String urlID)
        {
            var mainWindow = GlobalState.Instance.MainWindow;

            if (mainWindow.InvokeRequired)
            {
                return String.Equals(mainWindow.Invoke(new Func<IEnumerable<X509Certificate2>, string, bool>(AddCerificateException), new object[] { certs, urlID }).ToString(), true.ToString());
            }
            bool added = false;
            // Nothing to ask about without a leaf certificate.
            if ((certs == null) || (certs.Count() == 0) || (certs.FirstOrDefault()==null))
            {
                return false;
            }
            X509Chain chain = new X509Chain();
            if (certs.Count() > 1)
            {
                foreach (var item in certs.Skip(1))
                {
                    chain.ChainPolicy.ExtraStore.Add(item);
                }
            }

            chain.Build(certs.FirstOrDefault());


           

            var added_certs = new X509Certificate2Collection();
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                // As in ShowCertificate, chain certificates missing from the personal store are
                // put there only while the dialog is open and removed again in finally.
                foreach (var item in certs.Skip(1))
                {
                    if (!store.Certificates.Contains(item))
                    {
                        store.Add(item);
                        added_certs.Add(item);
                    }
                }

                var collection = new X509Certificate2Collection(certs.FirstOrDefault());
                var caption = tr("Do you want to allow conntection to the host {0} by add security exception for the certificate listed below?");
                caption = String.Format(caption, urlID);
                lock (s_trustedHostLock)
                {
                    // When an exception already exists for this id with a different key, the
                    // changed-certificate warning is placed in front of the question.
                    if (s_trustedHosts.TryGetValue(urlID, out var raw))
                    {
                        if (!raw.SequenceEqual(certs.FirstOrDefault().PublicKey.EncodedKeyValue.RawData))
                        {
                            caption = CertificateChangedWarning + "\r\n" + caption;
                        }
                    }
                }
                // The system selection dialog serves as the yes/no prompt: choosing the one listed
                // certificate counts as consent, and cancelling returns an empty collection.
                var validate = X509Certificate2UI.SelectFromCollection(collection,tr("The connection is not secure!"),
                    caption, X509SelectionFlag.SingleSelection, mainWindow.Handle);
                added = validate!=null && validate.Count>0;

                if (added)
                {
                    AddTrustedByException(certs, urlID);
                }
            }
            finally 
            {
                try
                {
                    // Cleanup failures are ignored, so the user's answer is still returned.
                    store.RemoveRange(added_certs);
                    store.Close();
                }
                catch 
                {
                }
            }

            return added;
        }

        /// <summary>
        /// Loads the security settings as integers and converts them into the enums and flags.
        /// Going through the property setters also pushes the encryption mode to the SDK and marks
        /// the module initialized. Enum.ToObject does not reject integers outside the enum.
        /// </summary>
        public static void Init()
        {
            var connectionEncryption = Settings.Settings.GetInt("/config/ConfigManager/Security/Encryption");
            var cetrificateValidation = Settings.Settings.GetInt("/config/ConfigManager/Security/Trust");
            var passwordPolicy = Settings.Settings.GetInt("/config/ConfigManager/Security/PasswordPolicy"); 
            PasswordPolicy = Convert.ToBoolean(passwordPolicy);
            EncryptConnection = (EncryptionEn)Enum.ToObject(typeof(EncryptionEn), Convert.ToInt32(connectionEncryption));
            CertificateVerificationLevel = (X509CertificateVerification)Enum.ToObject(typeof(X509CertificateVerification), Convert.ToInt32(cetrificateValidation));
            m_sealIntegrity = Settings.Settings.GetBool("/config/ConfigManager/Security/SealIntegrity");
            // Any validator set earlier is replaced by the default.
            ValidationWithCmPolicies = ValidateRemoteCertificate;
        }

      
        #region Generic struct definitions
   
        /// <summary>
        /// Certificate validationresult structure
        /// </summary>
        public enum TrustLevel
        {
            /// <summary>
            /// Unknown means no certificate result exists yet; the EncryptionPassed rules treat it
            /// differently from NoCertificate.
            /// </summary>
            Unknown = 0,
            NoCertificate = 1,
            NotTrusted = 2,
            Trusted = 3,
        }

        /// <summary>
        /// Delegate for ValidateRemoteCertificate
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public delegate ValidationResult CertificateValidation(String url, X509Certificate2 certificate, IEnumerable<X509Certificate2> chain, SslPolicyErrors sslPolicyErrors, ITLS tls);

        /// <summary>
        /// X509 certificate verification 
        /// </summary>
        public enum X509CertificateVerification
        {
            /// <summary>
            /// Declaration order matters: IgonreChainStatus compares levels with &lt;, so None and
            /// Valid rank below Trusted and IssuedByThisCA ranks above it.
            /// </summary>
            None,
            Valid,
            Trusted,
            IssuedByThisCA
        }

        /// <summary>
        /// Certificate validation result
        /// </summary>
        public struct ValidationResult
        {
            /// <summary>
            /// Trust is the computed level, ErrorMessage the joined chain or name errors or null,
            /// and TrustException whether a user exception produced the Trusted result.
            /// </summary>
            public CMSecurity.TrustLevel Trust;
            public String ErrorMessage;
            public bool TrustException;
        }
        /// <summary>
        /// Bundles the encryption verdict, trust level, platform policy errors and error text of a
        /// certificate check on an HTTP connection, together with the Applied flag.
        /// </summary>
        public struct HttpCertificateVaidationResult
        {
            public Boolean Applied;
            public ConnectionReqStatus Encryption;
            public TrustLevel TrustLevel;
            public SslPolicyErrors SslPolicyErrors;
            public String Error;
        }
        #endregion
    }
}
