/*
 * Extends ValueOptions with the data an ONVIF request carries: URL path, extra envelope namespace
 * and header content, HTTP client, parameter pairs, and the operation whose Response holds the
 * reply. All constructors except the copy constructor pass straight to the base. The PTZ
 * controller uses the synchronizing-object form, with a callback and a completion action as tag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class VOOnvif : ValueOptions
    {
        public string UrlPath = null;
        public string EnvelopeAuxNamespace = null;
        public string EnvelopeHeaderAuxContent = null;
        public IAdvHttpClient HttpClient = null;
        public List<StringPairObject> Params = null;
        public Resources.Devices.OnvifDevice.OnvifOperation Operation = null;

        public VOOnvif() : base()
        {
        }

        /// <summary>
        /// Shallow copy: the copy shares the Params list, HttpClient and Operation with vo.
        /// </summary>
        public VOOnvif(VOOnvif vo) : base(vo)
        {
            UrlPath = vo.UrlPath;
            EnvelopeAuxNamespace = vo.EnvelopeAuxNamespace;
            EnvelopeHeaderAuxContent = vo.EnvelopeHeaderAuxContent;
            HttpClient = vo.HttpClient;
            Params = vo.Params;
            Operation = vo.Operation;
        }

        public VOOnvif(IDynControl ctrl, object tag = null) : base(ctrl, tag)
        {
        }

        public VOOnvif(IDynControl dc, Device.ValueResponseEvent callback, object tag = null)
            : base(dc, callback, tag)
        {
        }

        public VOOnvif(ISynchronizeInvoke sync, Device.ValueResponseEvent callback, object tag = null)
            : base(sync, callback, tag)
        {
        }

        public static XmlNode Response(ValueOptions vo)
        {
            // Gives null when vo is not a VOOnvif or when its Operation is null.
            return (vo as VOOnvif)?.Operation?.Response;
        }
    }
}
