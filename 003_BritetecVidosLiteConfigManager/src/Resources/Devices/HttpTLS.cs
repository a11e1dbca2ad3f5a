/*
 * Holds the server and client certificates seen for one device and lets the user trust the server
 * certificate by exception. TrustException asks CMSecurity whether the stored server certificates
 * are trusted for the device's URL ID. TrustCurrentCertificate records such an exception and drops
 * the stored certificates. It then reconnects and reloads the device and raises
 * CertificateExceptionAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

internal class HttpTLS : ITLS, IDisposable
{
    private DateTime m_notAfter = DateTime.FromFileTime(0);

    protected IDevice m_device;

    protected List<X509Certificate2> m_serverCerts = new List<X509Certificate2>();
    protected List<X509Certificate2> m_clientCerts = new List<X509Certificate2>();

    public event Action CertificateExceptionAdded;

    public virtual IEnumerable<X509Certificate2> ClientCertificate => m_clientCerts;
    public virtual IEnumerable<X509Certificate2> ServerCertificate => m_serverCerts;

    public virtual Version Version => new Version();

    public HttpTLS(IDevice device, X509Certificate certificate = null)
    {
        m_device = device;

        // The given certificate is wrapped in a new X509Certificate2 before it is stored.
        if (certificate != null)
            m_serverCerts.Add(new X509Certificate2(certificate));
    }

    public bool TrustException(out bool certChanged)
    {
        certChanged = false;

        // Short-circuits: without a server certificate or device the result is false with
        // certChanged false, and CMSecurity is not asked.
        return
            ServerCertificate.Count() > 0 &&
            m_device != null &&
            CMSecurity.IsTrustedByException(ServerCertificate, m_device.URL.ID, out certChanged);
    }

    public virtual void Clear()
    {
        m_clientCerts = new List<X509Certificate2>();
        m_serverCerts = new List<X509Certificate2>();
    }

    public void TrustCurrentCertificate()
    {
        if (ServerCertificate.Count() > 0 && m_device != null)
        {
            CMSecurity.AddCerificateException(ServerCertificate, m_device.URL.ID);
            // Cleared before Reconnect, so the lists afterwards hold only certificates added
            // later.
            Clear();

            if (m_device != null)
            {
                m_device.Reconnect();
                m_device.LoadInitialValues(LoadInitialValuesMode.All);
            }
            CertificateExceptionAdded?.Invoke();
        }
    }

    public void Dispose()
    {
        m_device = null;
        Clear();
    }

    public void AddServerCertificate(X509Certificate2 cert)
    {
        // Builds a new list and swaps it in, so an enumeration already returned by
        // ServerCertificate keeps iterating its old list.
        var list = new List<X509Certificate2>(m_serverCerts);
        list.Add(new X509Certificate2(cert));
        m_serverCerts = list;
    }
}
