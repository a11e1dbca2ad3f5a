/*
 * Keeps a fixed table of known ONVIF services, each with its WSDL namespace and a short prefix. It
 * offers lookups from an enum value to its prefix, from a namespace reported by a device to the
 * enum value, and from an enum name to the enum value. All three tables are built once by the
 * static initializer and only read afterwards.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifServiceCollection
    {
        /// <summary>
        /// Filled by Init with exact, case-sensitive keys, so a namespace that differs in case or
        /// adds a trailing slash is not found.
        /// </summary>
        static Dictionary<string, OnvifService> m_serviceByNamespaceURL;
        /// <summary>
        /// Keyed by every ServiceEn name, including values with no registered service such as None.
        /// </summary>
        static Dictionary<string, ServiceEn> m_serviceByXpathName;

        public static Dictionary<ServiceEn, OnvifService> Services
        {
            get { return services; }
        }
        /// <summary>
        /// Static initializers run in textual order, so Init also fills the two lookup fields
        /// above. An initializer on a lookup field declared after this line would overwrite what
        /// Init built.
        /// </summary>
        static Dictionary<ServiceEn, OnvifService> services = Init();

        /// <summary>
        /// инициализация
        /// </summary>
        /// <returns></returns>
        static Dictionary<ServiceEn, OnvifService> Init()
        {
            //https://www.onvif.org/specs/srv/

            services = new Dictionary<ServiceEn, OnvifService>();
            // Dictionary.Add throws on a repeated key, so each enum value here, and each namespace
            // in the table built next, must appear only once. Otherwise the failure surfaces as a
            // TypeInitializationException on first use of the class.
            services.Add(ServiceEn.AccessControl, new OnvifService(ServiceEn.AccessControl, "http://www.onvif.org/ver10/accesscontrol/wsdl", "tac"));
            services.Add(ServiceEn.AccessRules, new OnvifService(ServiceEn.AccessRules, "http://www.onvif.org/ver10/accessrules/wsdl", "tar"));
            services.Add(ServiceEn.ActionEngine, new OnvifService(ServiceEn.ActionEngine, "http://www.onvif.org/ver10/actionengine/wsdl", "tae"));
            services.Add(ServiceEn.AdvancedSecurity, new OnvifService(ServiceEn.AdvancedSecurity, "http://www.onvif.org/ver10/advancedsecurity/wsdl", "tas"));
            services.Add(ServiceEn.Analytics, new OnvifService(ServiceEn.Analytics, "http://www.onvif.org/ver20/analytics/wsdl", "tan"));
            services.Add(ServiceEn.AnalyticsDevice, new OnvifService(ServiceEn.AnalyticsDevice, "http://www.onvif.org/ver10/analyticsdevice/wsdl", "tad"));
            services.Add(ServiceEn.AppMgmt, new OnvifService(ServiceEn.AppMgmt, "http://www.onvif.org/ver10/appmgmt/wsdl", "ans"));
            services.Add(ServiceEn.Credential, new OnvifService(ServiceEn.Credential, "http://www.onvif.org/ver10/credential/wsdl", "tcr"));
            services.Add(ServiceEn.Device, new OnvifService(ServiceEn.Device, "http://www.onvif.org/ver10/device/wsdl", "tds"));
            services.Add(ServiceEn.DeviceIO, new OnvifService(ServiceEn.DeviceIO, "http://www.onvif.org/ver10/deviceIO/wsdl", "tmd"));
            services.Add(ServiceEn.Display, new OnvifService(ServiceEn.Display, "http://www.onvif.org/ver10/display/wsdl", "tls"));
            services.Add(ServiceEn.DoorControl, new OnvifService(ServiceEn.DoorControl, "http://www.onvif.org/ver10/doorcontrol/wsdl", "tdc"));
            services.Add(ServiceEn.Events, new OnvifService(ServiceEn.Events, "http://www.onvif.org/ver10/events/wsdl", "tev"));
            services.Add(ServiceEn.Imaging, new OnvifService(ServiceEn.Imaging, "http://www.onvif.org/ver20/imaging/wsdl", "timg"));
            services.Add(ServiceEn.Media, new OnvifService(ServiceEn.Media, "http://www.onvif.org/ver10/media/wsdl", "trt"));
            services.Add(ServiceEn.Media2, new OnvifService(ServiceEn.Media2, "http://www.onvif.org/ver20/media/wsdl", "tr2"));
            services.Add(ServiceEn.PTZ, new OnvifService(ServiceEn.PTZ, "http://www.onvif.org/ver20/ptz/wsdl", "tptz"));
            services.Add(ServiceEn.Receiver, new OnvifService(ServiceEn.Receiver, "http://www.onvif.org/ver10/receiver/wsdl", "trv"));
            services.Add(ServiceEn.Recording, new OnvifService(ServiceEn.Recording, "http://www.onvif.org/ver10/recording/wsdl", "trc"));
            services.Add(ServiceEn.Replay, new OnvifService(ServiceEn.Replay, "http://www.onvif.org/ver10/replay/wsdl", "trp"));
            services.Add(ServiceEn.Schedule, new OnvifService(ServiceEn.Schedule, "http://www.onvif.org/ver10/schedule/wsdl", "tsc"));
            services.Add(ServiceEn.Search, new OnvifService(ServiceEn.Search, "http://www.onvif.org/ver10/search/wsdl", "tse"));
            services.Add(ServiceEn.Uplink, new OnvifService(ServiceEn.Uplink, "http://www.onvif.org/ver10/uplink/wsdl", "tup"));

            m_serviceByNamespaceURL = new Dictionary<string, OnvifService>();
            foreach (var owl in services)
                m_serviceByNamespaceURL.Add(owl.Value.Namespace, owl.Value);

            // Uses the enum names as spelled, so GetServiceByXpathServiceName accepts Media2 or
            // PTZ but not media2.
            m_serviceByXpathName = new Dictionary<string, ServiceEn>();
            foreach (ServiceEn se in System.Enum.GetValues(typeof(ServiceEn)))
                m_serviceByXpathName.Add(se.ToString(), se);

            return services;
        }

        /// <summary>
        /// Returns the prefix registered for the service, or an empty string for a value with no
        /// entry such as None.
        /// </summary>
        public static string GetPrefix(ServiceEn service)
        {
            OnvifService owl = null;
            if (!services.TryGetValue(service, out owl))
                return "";

            return owl.Prefix;
        }

        /// <summary>
        /// Maps a namespace from a GetServices response to its enum value. The ver20 media
        /// namespace gives Media2 and the ver10 one gives Media; an unknown namespace gives None.
        /// </summary>
        public static ServiceEn GetServiceByNamespace(string _namespace)
        {
            OnvifService retOv;
            if (!m_serviceByNamespaceURL.TryGetValue(_namespace, out retOv))
                return ServiceEn.None;
            return retOv.Service;
        }

        /// <summary>
        /// Resolves the part of a capability key before the first dot; a name not in the enum gives
        /// None.
        /// </summary>
        public static ServiceEn GetServiceByXpathServiceName(string service)
        {
            ServiceEn retSe = ServiceEn.None;
            if (m_serviceByXpathName.TryGetValue(service, out retSe))
                return retSe;
            return ServiceEn.None;
        }
    }

    /// <summary>
    /// One row of the service table: the enum value, its namespace text and its short prefix.
    /// </summary>
    public class OnvifService
    {
        public ServiceEn Service;
        public string Namespace = "";
        public string Prefix = "";

        public OnvifService(ServiceEn service, string namespaceURL, string prefix)
        {
            Service = service;
            Namespace = namespaceURL;
            Prefix = prefix;
        }
    }
}
