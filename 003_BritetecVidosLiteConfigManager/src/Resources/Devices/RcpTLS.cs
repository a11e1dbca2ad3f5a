/*
 * Exposes the TLS details of a device's RCP+ connection: its client certificate, the certificates
 * the device presents, and the negotiated protocol version. Each value is read from the device's
 * RCP+ client. The two certificate lists are cached in fields of the base class. They are fetched
 * again only while the cached list is still empty. The extension class turns the raw certificate
 * blobs returned by the client into X509 objects.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using X509CertificatePlus = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    internal class RcpTLS : HttpTLS
    {
        private RcppDevice Device => m_device as RcppDevice;

        public override IEnumerable<X509CertificatePlus> ClientCertificate
        {
            get
            {
                // An empty list means nothing has been fetched yet, so each access retries until
                // getInfo reports a result greater than zero.
                if (m_clientCerts.Count == 0)
                {
                    byte[] der = null;
                    var rc = Device.m_rcpClient;
                    if (rc != null && rc.getInfo((int)RcpCInfo.TLSClientCertificate, ref der) > 0)
                    {
                        m_clientCerts = new List<X509CertificatePlus>
                        {
                            new X509CertificatePlus(der)
                        };
                    }
                }

                return m_clientCerts;
            }
        }

        //
        // Summary:
        //     Returns the list of certificates presented by the device on the RCP+ connection.
        //
        // Returns:
        //     Returns list of server certificates
        public override IEnumerable<X509CertificatePlus> ServerCertificate
        {
            get
            {
                // GetRemoteCertificates never returns null, but it can return an empty list, so a
                // device with no certificates is queried again on every access.
                if (m_serverCerts.Count == 0)
                {
                    var c = Device.m_rcpClient;
                    if (c != null)
                    {
                        m_serverCerts = c?.GetRemoteCertificates();
                    }
                }

                return m_serverCerts;
            }
        }

        //
        // Summary:
        //     Returns the version number of protocol
        //
        // Returns:
        //     Returns the TLS protocol version, or 0.0 if unknown
        public override Version Version
        {
            get
            {
                var rc = Device.m_rcpClient;
                if (rc != null)
                {
                    int ti = rc.getInfo((int)RcpCInfo.TLSCurrentProtocol);
                    // Values up to 768 cannot go through the formula below. Only exactly 768 maps
                    // to 3.0, and anything lower is treated as unknown.
                    if (ti <= 768)
                    {
                        return ti == 768 ? new Version(3, 0) : new Version(0, 0);
                    }

                    // Splits the version into its high and low bytes. For example, 771 (0x0303)
                    // gives (771-512)>>8 = 1 and (3)-1 = 2, which is version 1.2.
                    return new Version((ti - 512) >> 8, (ti & 0xFF) - 1);
                }

                return new Version(0, 0);
            }
        }

        internal RcpTLS(RcppDevice d)
            : base(d)
        {

        }
    }

    public static class RcppClientCertificateExtension
    {
        public static List<X509CertificatePlus> GetRemoteCertificates(this RcpClient client)
        {
            // A null client gives a null array, so the method returns an empty list.
            var @byte = client?.getRemoteCertificate();

            var list = new List<X509CertificatePlus>();
            if (@byte != null && @byte.Length != 0)
            {
                byte[][] array = @byte;
                foreach (byte[] data in array)
                {
                    // A blob that the X509 constructor rejects is dropped, and the loop goes on
                    // with the remaining blobs.
                    try
                    {
                        X509CertificatePlus item = new X509CertificatePlus(data);
                        list.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
            return list;
        }
    }
}
