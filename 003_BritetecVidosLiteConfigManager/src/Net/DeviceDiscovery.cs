/*
 * Abstract base for probing a device at a URL. Start calls StartS1 directly when the URL host is
 * valid. Otherwise it resolves the domain name asynchronously through DNS, stores the IPv4 and
 * IPv6 addresses in the shared Url, chooses the IP version and then calls StartS1. Derived classes
 * override StartS1 and the virtual properties and fill the protected fields. They report
 * completion through SendDoneEvent, which records Result and raises done with the URL string.
 * Every DNS failure ends in done with false and ErrorGetHostAddresses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public abstract class DeviceDiscovery : IDeviceDiscovery
    {
        /// <summary>
        /// Unknown is the default until SendDoneEvent runs; this class itself only sets
        /// ErrorGetHostAddresses.
        /// </summary>
        public enum ResultEn : int
        {
            Unknown = 0,
            Error,
            ErrorGetHostAddresses,
            Ok
        }

        public delegate void DoneEvent(string url, Boolean success);
        public event DoneEvent done;

        /// <summary>
        /// Name resolution writes addresses and the IP version into this object, so derived code
        /// sees the resolved values.
        /// </summary>
        protected Url m_url;
        public Url URL
        {
            get { return m_url; }
        }

        protected DeviceType m_type;
        public virtual DeviceType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Returns an empty string unless a derived class overrides it.
        /// </summary>
        public virtual String HwVersion
        {
            get { return ""; }
        }

        protected String m_macAddress = "";
        public virtual String SwVersion
        {
            get { return m_swVersion; }
        }

        public virtual string MacAddress
        {
            get { return m_macAddress; }
            set { m_macAddress = value; }
        }

        protected String m_unitName = "";
        public virtual String UnitName
        {
            get { return m_unitName; }
            set { m_unitName = value; }
        }

        protected String m_manufacturer = "";
        public String Manufacturer
        {
            get { return m_manufacturer; }
        }

        protected String m_swVersion = "";

        protected ConfCapabilityList m_deviceCapability;
        public ConfCapabilityList DeviceCapability
        {
            get { return m_deviceCapability; }
        }

        /// <summary>
        /// Don't forget to consider derived class implementation
        /// </summary>
        protected Dictionary<int, string> m_cameraName = new Dictionary<int, string>();
        /// <summary>
        /// Don't forget to consider derived class implementation
        /// </summary>
        public virtual Dictionary<int, string> CameraName
        {
            get { return m_cameraName; }
        }


        /// <summary>
        /// Starts as true; derived classes set it to false when authentication fails.
        /// </summary>
        protected Boolean m_authenticationValid = true;
        public Boolean AuthenticationValid
        {
            get { return m_authenticationValid; }
        }

        protected ResultEn m_result;
        public ResultEn Result
        {
            get { return m_result; }
        }


        protected String m_errorMsg = "";
        public String ErrorMsg
        {
            get { return m_errorMsg; }
        }

        public virtual string GUID
        {
            get { return ""; }
        }

        public DeviceDiscovery(Url url)
        {
            m_url = url;
        }

        /// <summary>
        /// Only clears the camera names and drops the capability list; the Url is left untouched.
        /// </summary>
        public virtual void Dispose()
        {
            m_cameraName.Clear();
            m_deviceCapability = null;
        }

        public void Start()
        {
            if (m_url.IsValidHost)
            {
                StartS1();
            }
            else
            {
                GetHostAddress();
            }
        }

        /// <summary>
        /// Empty here, so unless a derived class overrides it, a valid host leads to no work and no
        /// done event.
        /// </summary>
        public virtual void StartS1()
        {
        }

        private void GetHostAddress()
        {
            try
            {
                // The instance is passed as the async state so the callback can check that the
                // result belongs to this URL.
                Dns.BeginGetHostAddresses(m_url.DomainName, BeginGetHostAddressesCallback, this);
            }
            catch (Exception e)
            {
                var logMsg = String.Format("{0}.{1}: '{2}' {3}", nameof(DeviceDiscovery), nameof(GetHostAddress), m_url?.ToString(), e.Message);
                CmLog.Log(LoggingType.DevDiscovery, logMsg);
                // A lookup that throws immediately, such as for an invalid name, is reported as
                // failed through done.
                SendDoneEvent(false, ResultEn.ErrorGetHostAddresses);
            }
        }

        private void BeginGetHostAddressesCallback(IAsyncResult ar)
        {
            string name = "";
            if (ar.AsyncState != null
                && ar.AsyncState is DeviceDiscovery)
            {
                name = (ar.AsyncState as DeviceDiscovery).m_url.DomainName;
            }
            // A state whose domain name doesn't match this instance's returns silently, without
            // raising done.
            if (name != m_url.DomainName) return;

            if (ar.IsCompleted)
            {
                IPAddress[] addr = null;

                try
                {
                    addr = Dns.EndGetHostAddresses(ar);
                }
                catch (Exception e)
                {
                    var logMsg = String.Format("{0}.{1}: '{2}' {3}", nameof(DeviceDiscovery), nameof(BeginGetHostAddressesCallback), name, e.Message);
                    CmLog.Log(LoggingType.DevDiscovery, logMsg);
                    SendDoneEvent(false, ResultEn.ErrorGetHostAddresses);
                    return;
                }

                // An empty address list counts as a failed lookup.
                if (addr == null || addr.Length == 0)
                {
                    SendDoneEvent(false, ResultEn.ErrorGetHostAddresses);
                    return;
                }

                Boolean ipv4ok = false;
                Boolean ipv6ok = false;

                // With several addresses of one family, the last one stored wins; two IPv4 results
                // leave the second in IpAddressV4.
                foreach (IPAddress ipa in addr)
                {
                    string ip = ipa.ToString();
                    if (ip != null && ip.Length > 0)
                    {
                        switch (ipa.AddressFamily)
                        {
                            case AddressFamily.InterNetwork:
                                ipv4ok = true;
                                m_url.IpAddressV4 = ip;
                                break;
                            case AddressFamily.InterNetworkV6:
                                ipv6ok = true;
                                m_url.IpAddressV6 = ip;
                                break;
                        }
                    }
                }

                if (ipv4ok || ipv6ok)
                {
                    // IPv4 is preferred whenever present; IPv6 is chosen only when no IPv4 address
                    // came back.
                    if (ipv4ok)
                    {
                        m_url.IPVersion = Url.IPVersionEn.IPv4;
                    }
                    else if (ipv6ok)
                    {
                        m_url.IPVersion = Url.IPVersionEn.IPv6;
                    }
                    StartS1();
                }
                else
                {
                    // Reached when the lookup returned addresses of other families only.
                    SendDoneEvent(false, ResultEn.ErrorGetHostAddresses);
                }
            }
            else
            {
                SendDoneEvent(false, ResultEn.ErrorGetHostAddresses);
            }
        }

        protected void SendDoneEvent(Boolean success, ResultEn result)
        {
            // Result is set before done is raised, so handlers can already read it.
            m_result = result;
            if (done != null)
            {
                done(m_url.URL, success);
            }
        }

   
    }
}
