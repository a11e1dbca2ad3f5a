/*
 * Collects certificate, key and cert-path-validation-policy data from each device over ONVIF
 * AdvancedSecurity requests and turns it into value maps and display values for a dynamic control.
 * Load clears the cache and sends three requests to every device. Each reply passes through
 * onLoad, which routes Certificate, CertPathValidationPolicy and KeyAttribute nodes into a
 * DeviceInfo kept per device, and fires the done callback once the expected replies have been
 * counted. Set and GetCertToken then read that cache: with one device, certificate IDs are used
 * directly; with several, subject names stand in so one choice can span all devices. GetPolicyID
 * reuses a matching policy or asks the device to create one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    class CertPathValidationPolicyHelper
    {
        /// <summary>
        /// Cache of parsed data keyed by device; cleared at each Load and filled lazily through
        /// getInfo.
        /// </summary>
        Dictionary<IDevice, DeviceInfo> Info = new Dictionary<IDevice, DeviceInfo>();
        /// <summary>
        /// Replies still outstanding; set to three per device by Load and decremented in onLoad.
        /// </summary>
        int m_pending;
        Action<string, object, ValueOptions> m_onDone;
        /// <summary>
        /// Returns the cached entry for a device, creating and storing an empty one on first use,
        /// so the add methods and GetPolicyID always get an entry.
        /// </summary>
        DeviceInfo getInfo(IDevice dev)
        {
            DeviceInfo info;
            if (Info.TryGetValue(dev, out info))
                return info;
            info = new DeviceInfo();
            Info.Add(dev, info);
            return info;
        }

        public void Load(IDynControl dc)
        {
            // Forwards the parent's synchronizer, the target devices and the control's AddValue,
            // which becomes the done callback.
            Load(dc.Info.IDynParentControl.Sync, dc.Info.IDynParentControl.IResourceView.Targets.Devices, dc.AddValue);

        }
        public void Load(ISynchronizeInvoke sync, IEnumerable<IDevice> devices, Action<string, object, ValueOptions> onDone)
        {
            // Clearing first drops devices from an earlier load, so Info.Count reflects only the
            // current targets; that count picks single- or multi-device behaviour later.
            Info.Clear();
            m_onDone = onDone;
            // Example: 2 devices give 6 expected replies, one per request per device.
            m_pending = devices.Count() * 3; // 3 Fragen pro Device
            var requests = new List<DeviceValueRequest>
            {
                new DeviceValueRequest("onvif:/AdvancedSecurity/GetAllCertificates",
                    new VOOnvif(sync, onLoad)),
                new DeviceValueRequest("onvif:/AdvancedSecurity/GetAllCertPathValidationPolicies",
                    new VOOnvif(sync, onLoad)),
                new DeviceValueRequest("onvif:/AdvancedSecurity/GetAllKeys",
                    new VOOnvif(sync, onLoad))
            };
            // The same three requests go to every device; replies come back through onLoad via the
            // sync object given to each VOOnvif.
            OnvifRequest.RequestInOwnThread(requests, devices);
        }


        /// <summary>
        /// Runs once per reply. Replies with no response body are still counted, so the done
        /// callback fires after every reply.
        /// </summary>
        void onLoad(string id, object val, ValueOptions vo)
        {
            // If the options are not VOOnvif, or there is no operation or response, data is null
            // and only the counter step below runs.
            var data = (vo as VOOnvif)?.Operation?.GetResponse();

            // The foreach below is the body of this if, so only non-null responses are parsed.
            if (data != null)

            foreach (XmlNode child in data.ChildNodes)
            {
                if (child.LocalName == "Certificate")
                    addCert(vo.Device, child);
                else if (child.LocalName == "CertPathValidationPolicy")
                    addPolicy(vo.Device, child);
                else if (child.LocalName == "KeyAttribute")
                    addKey(vo.Device, child);
            }

            // The done callback fires when the counter reaches zero and receives the options of
            // that last reply.
            if (--m_pending <= 0)
                m_onDone?.Invoke(nameof(CertPathValidationPolicyHelper), null, vo);
        }

        /// <summary>
        /// Child order matters: KeyID and CertificateContent are stored under the most recent
        /// CertificateID seen, which starts as "".
        /// </summary>
        void addCert(IDevice dev, XmlNode cert)
        {
            var info = getInfo(dev);
            string certID = "";
            foreach (XmlNode child in cert.ChildNodes)
            {
                if (child.LocalName == "CertificateID")
                    certID = child.InnerText;
                else if (child.LocalName == "KeyID")
                    info.KeyByCertID[certID] = child.InnerText;
                if (child.LocalName == "CertificateContent")
                {
                    // CertificateContent is base64-encoded certificate data; its simple name
                    // becomes the subject shown for this certificate ID.
                    X509Certificate2 cert509 = new X509Certificate2(Convert.FromBase64String(child.InnerText));
                    info.SubjectByCertID[certID] = cert509.GetNameInfo(X509NameType.SimpleName, false);
                }
            }
        }

        /// <summary>
        /// hasPrivateKey must be the exact text "true"; any other text leaves the key out of
        /// PrivateKeyIDs.
        /// </summary>
        void addKey(IDevice dev, XmlNode cert)
        {
            var info = getInfo(dev);
            string keyId = "";
            foreach (XmlNode child in cert.ChildNodes)
            {
                if (child.LocalName == "KeyID")
                    keyId = child.InnerText;

                if (child.LocalName == "hasPrivateKey" && child.InnerText == "true")
                    info.PrivateKeyIDs.Add(keyId);
            }
        }

        /// <summary>
        /// Each CertPathValidationPolicyID starts a fresh list that later TrustAnchor children
        /// fill, replacing any earlier list for that ID; a TrustAnchor seen before any ID is
        /// skipped because certList is still null.
        /// </summary>
        void addPolicy(IDevice dev, XmlNode cert)
        {
            var info = getInfo(dev);

            List<string> certList = null;
            foreach (XmlNode child in cert.ChildNodes)
            {
                if (child.LocalName == "CertPathValidationPolicyID")
                    info.CertListByPolicy[child.InnerText] = certList = new List<string>();
                if (child.LocalName == "TrustAnchor" && certList != null)
                {
                    foreach (XmlNode cert2 in child.ChildNodes)
                    {
                        // The text of each TrustAnchor child is taken as a certificate ID.
                        certList.Add(cert2.InnerText);
                    }
                }
            }
        }

        /// <summary>
        /// Per-device lookup tables built from the three kinds of reply.
        /// </summary>
        class DeviceInfo
        {
            public Dictionary<string, string> SubjectByCertID = new Dictionary<string, string>();
            public Dictionary<string, List<string>> CertListByPolicy = new Dictionary<string, List<string>>();
            public Dictionary<string, string> KeyByCertID = new Dictionary<string, string>(); // CertificateID ==> KeyID
            public HashSet<string> PrivateKeyIDs = new HashSet<string>();
        }

        /// <summary>
        /// Builds a "|"-separated key=value list of certificates whose key has a private-key status
        /// equal to hasPrivateKey; certificates with no KeyID entry are always left out.
        /// </summary>
        internal string getValueMap(bool hasPrivateKey = false)
        {
            var sb = new StringBuilder();
            bool first = true;
            // Single device: entries are certificateID=subject, for example "c1=cam|c2=ca".
            if (Info.Count == 1)
            {
                var info = Info.First().Value;
                foreach (var kv in info.SubjectByCertID)
                {
                    string keyID;
                    if (info.KeyByCertID.TryGetValue(kv.Key, out keyID) && info.PrivateKeyIDs.Contains(keyID) == hasPrivateKey)
                    {
                        if (!first)
                            sb.Append('|');
                        sb.Append(kv.Key).Append('=').Append(kv.Value);
                        first = false;
                    }
                }
            }
            else
            {
                // Counts how many devices offer each subject; a subject counted on every device is
                // emitted as subject=subject. Example: 3 devices with "ca" on all three gives
                // "ca=ca"; on only two it is omitted. With no devices the result is "".
                var cnt = new Dictionary<string, int>();
                foreach (var di in Info.Values)
                {
                    foreach (var kv in di.SubjectByCertID)
                    {
                        string keyID;
                        if (di.KeyByCertID.TryGetValue(kv.Key, out keyID) && di.PrivateKeyIDs.Contains(keyID) == hasPrivateKey)
                        {
                            if (cnt.ContainsKey(kv.Value))
                                cnt[kv.Value]++;
                            else
                                cnt[kv.Value] = 1;
                        }
                    }
                }
                foreach (var kv in cnt)
                {
                    if (kv.Value == Info.Count)
                    {
                        if (!first)
                            sb.Append('|');
                        sb.Append(kv.Key).Append('=').Append(kv.Key);
                        first = false;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts a stored device value into display text. For certificates this is the ID itself
        /// with one device, or its subject name with several. For policies it is the "|"-joined
        /// trust-anchor list, mapped to subjects when there are several devices. An unknown device
        /// or ID gives "".
        /// </summary>
        string getValue(IDevice dev, string id, bool isCert)
        {
            DeviceInfo info;
            if (!Info.TryGetValue(dev, out info))
                return "";
            if (isCert)
            {
                if (Info.Count > 1)
                {
                    string name;
                    if (info.SubjectByCertID.TryGetValue(id, out name))
                        return name;
                    return "";
                }
                else
                {
                    return id;
                }
            }
            else
            {
                var sb = new StringBuilder();
                if (info.CertListByPolicy.TryGetValue(id, out var certlist))
                {
                    foreach (var cert in certlist)
                    {
                        var cert2 = cert;
                        if (Info.Count > 1)
                            cert2 = info.SubjectByCertID[cert2];
                        if (sb.Length > 0)
                            sb.Append("|");
                        sb.Append(cert2);
                    }
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// The value map is set before the value so the control can resolve it. With one device,
        /// only the first entry's value is shown; otherwise each device's value is converted and
        /// assigned through a container.
        /// </summary>
        public void Set(IDynControl dc, StringValuePairContainer values, bool needsPrivateKey = false)
        {
            dc.SetAttribute("valuemap", getValueMap(needsPrivateKey));
            if (Info.Count == 1)
                dc.ValueString = values.Count > 0 ? getValue((values.First().Key as IDevice), values.Value, needsPrivateKey) : "";
            else
            {
                var dicValues = new StringValuePairContainer();
                foreach (var kv in values)
                {
                    dicValues.SetValue(kv.Key, getValue(kv.Key as IDevice, kv.Value, needsPrivateKey));
                }

                dicValues.Assign(dc);
            }
        }

        /// <summary>
        /// Resolves a policy ID for a chosen trust-anchor list and reports it through vo.Callback.
        /// An empty valuemap reports "" at once, and an existing policy whose joined certificate
        /// list equals valuemap is reused. Otherwise a create request is sent, and its answer
        /// arrives in onNewPolicy.
        /// </summary>
        public void GetPolicyID(IDevice dev, string valuemap, ValueOptions vo)
        {
            // vo.Device comes from vo.Tag, not from dev.
            vo.Device = vo.Tag as IDevice;
            var info = getInfo(dev);
            if (valuemap == "")
            {
                vo.Callback.Invoke("", "", vo);
                return;
            }
            foreach (var kv in info.CertListByPolicy)
            {
                if (String.Join("|", kv.Value) == valuemap)
                {
                    vo.Callback.Invoke("", kv.Key, vo);
                    return;
                }
            }

            // Erzeugt ein CertPathValidationPolicy
            var sb = new StringBuilder();
            // The request body holds empty parameters and one TrustAnchor listing each chosen
            // CertificateID.
            sb.Append("<tas:Parameters /><tas:TrustAnchor>");
            var ca = valuemap.Split('|');
            foreach (var text in ca)
            {
                // Only the part before '=' is kept, so "c1=cam|c2=ca" sends c1 and c2.
                string txt = text.Split('=')[0];
                sb.Append("<tas:CertificateID>")
                    .Append(txt)
                    .Append("</tas:CertificateID>");
            }
            sb.Append("</tas:TrustAnchor>");

            // The caller's options travel as the tag of the new VOOnvif so onNewPolicy can reach
            // their callback.
            dev.RequestAsync(new DeviceValueRequest("onvif:/AdvancedSecurity/CreateCertPathValidationPolicy",
                sb.ToString(), new VOOnvif(vo.Sync, onNewPolicy, vo)));
        }
        void onNewPolicy(string id, object value, ValueOptions vo)
        {
            // Only the first child of the response is checked; unless it is a
            // CertPathValidationPolicyID element, no callback is made.
            var data = (vo as VOOnvif)?.Operation?.GetResponse()?.FirstChild;
            vo = vo.Tag as ValueOptions;
            if (vo != null && data != null && data.LocalName == "CertPathValidationPolicyID")
                vo.Callback.Invoke("", data.InnerText, vo);
        }

        /// <summary>
        /// Maps the control's selection back to a certificate ID for one device. Multiple-value
        /// controls return that device's entry, and a single device returns the shown value
        /// unchanged because it is already the ID. With several devices, the certificate whose
        /// subject equals the shown text is returned, or "" if none matches.
        /// </summary>
        public string GetCertToken(IDynControl dc, IDevice dev, StringValuePairContainer values)
        {
            DeviceInfo info;
            if (!Info.TryGetValue(dev, out info))
                return "";
            var value = "";
            if (dc.MultipleValue)
            {
                return values[dev];
            }
            value = dc.ValueString;

            if (Info.Count == 1)
                return value;

            foreach (var kv in info.SubjectByCertID)
                if (kv.Value == value)
                    return kv.Key;

            return "";
        }
    }
}
