/*
 * Lets a user manage the X.509 certificates, key pairs and TLS server certificate assignments of
 * ONVIF devices through the AdvancedSecurity service. LoadValues requests the assigned certificate
 * paths, all certificates and all keys, and OnValuesReceived turns the replies into local
 * dictionaries and a tree of certificates. Add, Remove and the SSL selector change only local
 * state until SaveValues, which builds ordered request lists and sends the first non-empty one;
 * SaveValuesStepper then sends each following list from its response callback. Create runs
 * separately and at once: it creates a key pair, polls the key status on a timer, then asks for a
 * self-signed certificate or a signing request.
 */
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Settings page for the device certificate store; holds pending adds and deletes between UI
    /// actions and the next SaveValues call.
    /// </summary>
    internal class OnvifSettingsSecurityCertificates : OnvifSettings
    {
        /// <summary>
        /// Control IDs of this page; OnValueChanged compares the parsed target name of a changed
        /// control against these, and GetSlave looks controls up by them.
        /// </summary>
        public class CIDs
        {
            public const string Certificates = "Certificates";
            public const string Add = "Add";
            public const string Remove = "Remove";
            public const string Create = "Create";
            public const string Info = "Info";
            public const string Alias = "Alias";
            public const string IssuedTo = "IssuedTo";
            public const string IssuedBy = "IssuedBy";
            public const string Valid = "Valid";
            public const string PrivateKey = "PrivateKey";
            public const string SSL = "SSL";
        }
        /// <summary>
        /// Certificates keyed by ID, holding both device certificates and locally added ones whose
        /// temporary IDs start with "##" until they are uploaded.
        /// </summary>
        Dictionary<string, Certificate> m_certificates = new Dictionary<string, Certificate>();
        /// <summary>
        /// Certification paths currently assigned as server certificates, keyed by path ID; their
        /// certificate lists are filled later by UpdateCertificationPathInfo.
        /// </summary>
        Dictionary<string, CertificationPath> m_sslPathes = new Dictionary<string, CertificationPath>();
        /// <summary>
        /// Device certificate IDs the user removed; each becomes a DeleteCertificate request on
        /// save.
        /// </summary>
        List<string> m_certToDelete = new List<string>();
        /// <summary>
        /// Key IDs whose private keys go with removed certificates; each becomes a DeleteKey
        /// request on save.
        /// </summary>
        List<string> m_keyToDelete = new List<string>();
        /// <summary>
        /// Certificates added from files and not yet uploaded; Remove drops a certificate from here
        /// instead of queuing a delete.
        /// </summary>
        List<Certificate> m_certToAdd = new List<Certificate>();
        /// <summary>
        /// Key attributes read from GetAllKeys, keyed by KeyID; used to tell whether a certificate
        /// has a private key on the device.
        /// </summary>
        Dictionary<string, KeyAttribute> m_keys = new Dictionary<string, KeyAttribute>();

        /// <summary>
        /// SaveValues creates six lists each time; SaveValuesStepper removes the head of the first
        /// non-empty list per response and moves to the next list once one runs dry.
        /// </summary>
        List<DeviceValueRequest>[] m_saveRequestLists;  //0=upload cert 1=updatecert(deprecated) 2=update certpath 3=part O delete 4=part n delete
        /// <summary>
        /// Mirrors the certificate IDs shown in the Certificates tree and remembers the selected
        /// node across reloads.
        /// </summary>
        GTreeMap<string, string> m_treeMap = new GTreeMap<string, string>();

        /// <summary>
        /// Capabilities of the first device's AdvancedSecurity service; Create reads the supported
        /// RSA key lengths and elliptic curves from it.
        /// </summary>
        ServiceCapabilitiesBase m_caps = null;

        /// <summary>
        /// Static, so at most one key status poll runs across all instances; it is created in
        /// OnKeyCreated and set back to null when polling ends.
        /// </summary>
        static System.Timers.Timer m_keyCreateTimer = null;

        /// <summary>
        /// Value map for the SSL selector when the certificate has a private key on the device; the
        /// numbers match the SslUsage values and path positions plus one.
        /// </summary>
        static string SslChoiceString = trx("0=Off|1=Device Certificate|2=Intermediate Cert|3=CA");
        /// <summary>
        /// Value map for certificates without a private key, which can only be off or referenced as
        /// a chain member with value 2.
        /// </summary>
        static string SslChoiceStringPublic = trx("0=Off|2=Reference");

        public OnvifSettingsSecurityCertificates(OnvifBaseControl parent) : base(parent) { }

        /// <summary>
        /// Factory used to create this page for a parent control.
        /// </summary>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsSecurityCertificates(parent);
        }

        /// <summary>
        /// Identifier under which this settings page is registered.
        /// </summary>
        public static string SettingsID
        {
            get { return "device.certificates"; }
        }

        /// <summary>
        /// Translates UI text within the "OnvifSettings" translation context.
        /// </summary>
        static string trx(string text)
        {
            return Translator.Translate("OnvifSettings", text);
        }

        /// <summary>
        /// When key is empty, it is derived from the control's ID; the parsed target name picks the
        /// action, and only the tree selection avoids marking the page as changed.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null) return;
            if (string.IsNullOrEmpty(key))
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            CmTarget target = ControlManagerTools.Parse(key);
            switch (target.Name)
            {
                case CIDs.Certificates:
                    // A new selection is not an edit, so the tree control's change flag is cleared
                    // before the detail fields are refreshed.
                    iDynControl.IsValueChanged = false;
                    m_treeMap.UpdateLastSelectedNodes(iDynControl);
                    SelectedCertIndexChanged();
                    return;
                case CIDs.SSL:
                    // The new SSL usage is only stored on the certificate here; path changes are
                    // worked out in SaveValues.
                    m_onvifBaseControl.SetValueChanged(true);
                    OnSSLChanged();
                    return;
                case CIDs.Add:
                    Add();
                    return;
                case CIDs.Remove:
                    Remove();
                    return;
                case CIDs.Create:
                    Create();
                    return;
                case CIDs.Info:
                    ShowInfo();
                    return;
                default:
                    m_onvifBaseControl.SetValueChanged(true);
                    return;
            }
        }

        /// <summary>
        /// Starts the asynchronous read of the three AdvancedSecurity lists; the replies reach
        /// OnValuesReceived.
        /// </summary>
        public override void LoadValues()
        {
            List<string> reqList = new List<string>() {
            "onvif:/AdvancedSecurity/GetAssignedServerCertificates",
            "onvif:/AdvancedSecurity/GetAllCertificates",
            "onvif:/AdvancedSecurity/GetAllKeys"
        };
            m_onvifBaseControl.LoadValues(reqList);
            // The capabilities are taken from the first device only and cached for Create.
            m_caps = m_onvifBaseControl.Devices.First().OnvifDeviceClass.ServiceCapabilities[ServiceEn.AdvancedSecurity];
        }

        /// <summary>
        /// Rebuilds all local state from the read replies; each device replaces what an earlier one
        /// wrote, so the lists come from the last device that answered.
        /// </summary>
        void SetReceivedValues()
        {
            m_treeMap.Clear();
            m_certificates.Clear();
            m_keys.Clear();
            m_sslPathes.Clear();
            foreach (Device device in Devices)
            {
                // Creating certificates is offered whenever at least one device is present.
                GetSlave(CIDs.Create).Visible = true;
                // The certificates are read only if the assigned paths reply exists, and the keys
                // only if the certificates reply exists.
                XmlNode node = device.OnvifDeviceClass.GetServiceOperationNode("AdvancedSecurity/GetAssignedServerCertificates", false, true);
                if (node != null)
                {
                    Deserializer ds = new Deserializer(node);

                    // At this stage each path holds only its ID; the certificate lists come from
                    // the GetCertificationPath replies requested below.
                    m_sslPathes = ds.ReadCollection<CertificationPath>("CertificationPathID");
                    node = device.OnvifDeviceClass.GetServiceOperationNode("AdvancedSecurity/GetAllCertificates", false, true);
                    if (node != null)
                    {
                        ds = new Deserializer(node);
                        m_certificates = ds.ReadCollection<Certificate>("Certificate");
                        foreach (string id in m_certificates.Keys)
                        {
                            m_treeMap.AddNode(null, id, id, id);
                        }
                        node = device.OnvifDeviceClass.GetServiceOperationNode("AdvancedSecurity/GetAllKeys", false, true);
                        if (node != null)
                        {
                            ds = new Deserializer(node);
                            m_keys = ds.ReadCollection<KeyAttribute>("KeyAttribute");
                        }
                    }
                }
            }
            // Pushes the whole node list to the tree, then restores the selection held by the tree
            // map so a reload keeps the chosen certificate.
            GetSlave(CIDs.Certificates).Set("AddNodes", m_treeMap.Nodes);
            m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.Certificates));
            // One GetCertificationPath request per assigned path, with the path as tag, so
            // UpdateCertificationPathInfo can fill it and set the SslUsage of its certificates.
            foreach (CertificationPath path in m_sslPathes.Values)
            {
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/GetCertificationPath", path, GetValueOptions(UpdateCertificationPathInfo, path)));
            }
            // Refreshes the detail fields for the restored selection.
            SelectedCertIndexChanged();
        }

        /// <summary>
        /// Builds every pending change as device requests and starts the chain; the local pending
        /// lists are cleared right away, as the requests now hold what they need.
        /// </summary>
        public override void SaveValues()
        {
            const int NUM_REQUEST_ARRAYS = 6;
            // Index 0 holds uploads, 2 the path changes and 3 the certificate and key deletes; the
            // other indexes stay empty here.
            m_saveRequestLists = new List<DeviceValueRequest>[NUM_REQUEST_ARRAYS];
            for (int i = 0; i < m_saveRequestLists.Length; i++)
            {
                m_saveRequestLists[i] = new List<DeviceValueRequest>();
            }
            foreach (Certificate cert in m_certToAdd)
            {
                // Certificates loaded from a PKCS#12 file are uploaded with their private key and,
                // if given, the passphrase; others are uploaded as plain certificate data.
                if (cert.Pkcs12 == null)
                {
                    UploadCertificateRequest req = new UploadCertificateRequest();
                    req.Certificate = cert.Data;
                    req.Alias = cert.Alias;
                    // The certificate is the tag so that, once uploaded, SaveValuesStepper can
                    // replace its temporary "##" ID with the device's ID.
                    m_saveRequestLists[0].Add(new DeviceValueRequest("onvif:/AdvancedSecurity/UploadCertificate", req, GetValueOptions(SaveValuesStepper, cert)));
                }
                else
                {
                    UploadCertificateWithPrivateKeyInPKCS12 req = new UploadCertificateWithPrivateKeyInPKCS12();
                    req.CertWithPrivateKey = cert.Pkcs12;
                    req.CertificationPathAlias = cert.Alias;
                    if (!string.IsNullOrEmpty(cert.Password))
                        req.Passphrase = cert.Password;
                    m_saveRequestLists[0].Add(new DeviceValueRequest("onvif:/AdvancedSecurity/UploadCertificateWithPrivateKeyInPKCS12", req, GetValueOptions(SaveValuesStepper, cert)));
                }
            }
            foreach (string certToBeDeleted in m_certToDelete)
            {
                DeleteCertificateRequest req = new DeleteCertificateRequest();
                req.CertificateID = certToBeDeleted;
                m_saveRequestLists[3].Add(new DeviceValueRequest("onvif:/AdvancedSecurity/DeleteCertificate", req, GetValueOptions(SaveValuesStepper)));
            }
            foreach (string keyTobeDeleted in m_keyToDelete)
            {
                m_saveRequestLists[3].Add(new DeviceValueRequest("onvif:/AdvancedSecurity/DeleteKey", new SingleElementTokenRequest("tas:KeyID ", keyTobeDeleted), GetValueOptions(SaveValuesStepper)));
            }
            // Built after the uploads are queued but before anything is sent, so the upload
            // responses can still patch temporary IDs in these path requests.
            m_saveRequestLists[2] = AddCertificationPathUpdates();
            // Sends only the first non-empty list among indexes 0 to 4; SaveValuesStepper sends
            // the others. For example, with no uploads but one delete, list 3 is sent first.
            for (int i = 0; i < NUM_REQUEST_ARRAYS - 1; i++)
            {
                if (m_saveRequestLists[i].Count > 0)
                {
                    m_onvifBaseControl.SaveValues(m_saveRequestLists[i]);
                    break;
                }
            }
            m_onvifBaseControl.IDynControl.IsValueChanged = false;
            m_certToAdd.Clear();
            m_certToDelete.Clear();
            m_keyToDelete.Clear();
        }

        /// <summary>
        /// Wraps the control, an optional tag and the response callback into the options passed
        /// with each device request.
        /// </summary>
        ValueOptions GetValueOptions(Device.ValueResponseEvent resp, object tag = null)
        {
            return new VOOnvif((IDynControl)m_onvifBaseControl.IDynControl, tag) { Callback = resp };
        }

        /// <summary>
        /// Response callback for every request sent by SaveValues; it assumes responses arrive in
        /// the order the requests were listed.
        /// </summary>
        void SaveValuesStepper(string id, object val, ValueOptions vo)
        {
            // A missing response body is recorded as an error message on the options.
            var responseNode = (vo as VOOnvif)?.Operation.GetResponse();
            if (responseNode == null) { vo.ErrorMessage = "Response body missing"; }
            // Finds the list the answered request came from: the first non-empty one, stopping at
            // index 5.
            int partToWrite = 0;
            while (m_saveRequestLists[partToWrite].Count == 0 && partToWrite < 5)
                partToWrite++;
            // Drops the answered request so the list's count tells when the list is finished.
            m_saveRequestLists[partToWrite].RemoveAt(0);
            if (vo.Error)
            {
                m_onvifBaseControl.IDynControl.AddErrorMessage(vo.ErrorMessage);
            }
            // After any read or write error the chain stops and the remaining requests are not
            // sent.
            if (m_onvifBaseControl.IDynControl.ReadWriteError) return;
            switch (partToWrite)
            {
                // Upload responses update the IDs in the pending path requests; create-path
                // responses that carry a new path ID add or replace the server assignment, using
                // the replaced path ID held in the tag.
                case 0: UpdateCertificateIDsInPath(vo.Tag as Certificate, responseNode); break;
                case 2: if (responseNode != null && new Deserializer(responseNode).Read("CertificationPathID", null) != null) UpdatePathIDsInSslRequests(vo.Tag as string, responseNode); break;
            }
            // Once the current list is empty, the next non-empty list is sent; when none is left,
            // the saved event is raised.
            if (m_saveRequestLists[partToWrite].Count == 0)
            {
                while (m_saveRequestLists[partToWrite].Count == 0 && partToWrite < 5)
                    partToWrite++;
                if (partToWrite < 5)
                {
                    m_onvifBaseControl.SaveValues(m_saveRequestLists[partToWrite]);
                }
                else
                {
                      m_onvifBaseControl.IDynControl.SendEventValueSaved();
                }
            }
        }

        /// <summary>
        /// Swaps the temporary ID of an uploaded certificate for the ID in the response, in every
        /// pending CreateCertificationPath request and on the certificate.
        /// </summary>
        void UpdateCertificateIDsInPath(Certificate cert, XmlNode val)
        {
            if (val == null) return;

            Deserializer ds = new Deserializer(val);
            // Plain uploads answer with CertificateID; the PKCS#12 upload answers with
            // CertificationPathID, which is used instead.
            string oldCertID = ds.Read("CertificateID", null);

            if (oldCertID == null)
            {
                oldCertID = ds.Read("CertificationPathID", null);
            }

            string keyid = ds.Read("KeyID", null);
            // For example, a pending path [##3, 17] becomes [42, 17] after the upload of ##3
            // returns ID 42.
            foreach (DeviceValueRequest req in m_saveRequestLists[2])
            {
                CreateCertificationPathRequest path = (req.Attachment as CreateCertificationPathRequest);
                if (path == null) continue;
                for (int i = 0; i < path.CertificateIDs.CertificateID.Count; i++)
                {
                    if (path.CertificateIDs.CertificateID[i] == cert.ID)
                        path.CertificateIDs.CertificateID[i] = oldCertID;
                }
            }
            cert.ID = oldCertID;
            cert.KeyID = keyid;
        }

        /// <summary>
        /// With no replaced path ID, the new path is added as a server certificate assignment;
        /// otherwise the assignment of the old path is replaced by the new one.
        /// </summary>
        void UpdatePathIDsInSslRequests(string replace, XmlNode val)
        {
            Deserializer ds = new Deserializer(val);
            string newPathID = ds.Read("CertificationPathID");
            SingleElementTokenRequest req;
            if (replace == null)
            {
                req = new SingleElementTokenRequest("tas:CertificationPathID", newPathID);
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/AddServerCertificateAssignment", req));
            }
            else
            {
                GenericStringRequest reqData;
                List<string[]> args = new List<string[]>();
                args.Add(new string[] { "tas:OldCertificationPathID", replace });
                args.Add(new string[] { "tas:NewCertificationPathID", newPathID });
                reqData = new GenericStringRequest(args);
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/ReplaceServerCertificateAssignment", reqData));
            }
        }

        /// <summary>
        /// Compares the stored server paths with the SslUsage values and returns the requests that
        /// delete, create and unassign paths, in that order.
        /// </summary>
        List<DeviceValueRequest> AddCertificationPathUpdates()
        {
            List<DeviceValueRequest> result = new List<DeviceValueRequest>();
            List<string> deleteID = new List<string>();
            foreach (CertificationPath cert in m_sslPathes.Values)
            {
                // A stored path is dropped when its first certificate is no longer marked 1 or a
                // later one is no longer marked 2 or 3.
                bool remove = false;
                Certificate cc = null;
                for (int i = 0; i < cert.CertificateIDs.Count; i++)
                {
                    // TryGetValue sets cc to null on a miss, so after the loop cc is the result
                    // for the last ID in the path.
                    if (m_certificates.TryGetValue(cert.CertificateIDs[i], out cc))
                    {
                        if (i == 0 & cc.SslUsage != 1) remove = true;
                        if (i > 0 & cc.SslUsage != 2 & cc.SslUsage != 3) remove = true;
                    }
                }
                // If the path is still valid but more issuer certificates now match, it is also
                // dropped, and a longer path is created below.
                if (!remove & cc != null)
                {
                    if (CheckAndAddCertificateToPath(cert, cc)) remove = true;
                }
                if (remove) deleteID.Add(cert.ID);
            }
            // Removing these before the next loop lets the leaf certificates of the dropped paths
            // get new paths there.
            foreach (string id in deleteID)
            {
                m_sslPathes.Remove(id);
            }
            List<CertificationPath> addCp = new List<CertificationPath>();
            // Every certificate marked 1 without a path starting with it gets a new path, leaf
            // first, followed by the issuer chain found below.
            foreach (Certificate certificate in m_certificates.Values)
            {
                if (certificate.SslUsage == 1 && GetSslPath(certificate.ID) == null)
                {
                    CertificationPath cert = new CertificationPath();
                    cert.CertificateIDs.Add(certificate.ID);
                    CheckAndAddCertificateToPath(cert, certificate);
                    addCp.Add(cert);
                }
            }
            foreach (string id in deleteID)
            {
                SingleElementTokenRequest req = new SingleElementTokenRequest("tas:CertificationPathID", id);
                result.Add(new DeviceValueRequest("onvif:/AdvancedSecurity/DeleteCertificationPath", req, GetValueOptions(SaveValuesStepper)));
            }
            // Example: stored path P1 [C1], with C2 newly marked 2 and C2's subject equal to C1's
            // issuer. P1 is deleted and a path [C1, C2] is created with tag P1.
            foreach (CertificationPath cert in addCp)
            {
                CreateCertificationPathRequest req = new CreateCertificationPathRequest();
                req.CertificateIDs.CertificateID = cert.CertificateIDs;
                // Each new path takes the first remaining deleted path ID, if any, as its tag and
                // uses it up. For example, with deleted IDs [A,B] and one new path, the path is
                // tagged A and B is left. SaveValuesStepper then replaces the assignment of A with
                // the new path.
                string replaceID = deleteID.Count > 0 ? deleteID[0] : null;
                if (deleteID.Count > 0) deleteID.RemoveAt(0);
                result.Add(new DeviceValueRequest("onvif:/AdvancedSecurity/CreateCertificationPath", req, GetValueOptions(SaveValuesStepper, replaceID)));
            }
            // Deleted paths with no new path to replace them lose their server assignment.
            foreach (string certID in deleteID)
            {
                SingleElementTokenRequest req = new SingleElementTokenRequest("tas:CertificationPathID", certID);
                result.Add(new DeviceValueRequest("onvif:/AdvancedSecurity/RemoveServerCertificateAssignment", req, GetValueOptions(SaveValuesStepper)));
            }
            return result;
        }

        /// <summary>
        /// Appends to the path each other certificate marked 2 or 3 whose subject name equals the
        /// issuer name of current, and follows the chain upward from it.
        /// </summary>
        bool CheckAndAddCertificateToPath(CertificationPath cp, Certificate current)
        {
            bool change = false;
            if (current.Details != null)
            {
                // Names are compared as simple names, so the chain is matched by name only.
                string issuer = current.Details.GetNameInfo(X509NameType.SimpleName, true);
                foreach (Certificate cert in m_certificates.Values)
                {
                    if (cert.Details != null && cert != current)
                    {
                        string sub = cert.Details.GetNameInfo(X509NameType.SimpleName, false);
                        if (sub == issuer)
                        {
                            if (cert.SslUsage == 2 || cert.SslUsage == 3)
                            {
                                change = true;
                                cp.CertificateIDs.Add(cert.ID);
                                // Recursion stops at a self-issued certificate. Example: leaf
                                // issued by Inter, then Inter issued by Root, then Root issued by
                                // Root gives [leaf, Inter, Root].
                                if (cert.Details.GetNameInfo(X509NameType.SimpleName, true) != sub)
                                    CheckAndAddCertificateToPath(cp, cert);
                            }
                        }
                    }
                }
            }
            // True only if this level added a certificate; the result of the recursive calls is
            // not used.
            return change;
        }

        /// <summary>
        /// Parsed certificate of the selected tree node, or null when nothing is selected, the ID
        /// is unknown or the data cannot be parsed.
        /// </summary>
        X509Certificate2 GetSelectedCertificate()
        {
            string key = m_treeMap.GetLastSelectedNodeL0Object;
            if (String.IsNullOrEmpty(key)) return null;
            if (m_certificates.ContainsKey(key))
                return m_certificates[key].Details;
            else
                return null;
        }

        /// <summary>
        /// Loads a certificate file chosen by the user and adds it to the list as a pending upload
        /// under a temporary ID.
        /// </summary>
        private void Add()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Certificates (*.crt, *.cer, *.der,*.pem)|*.crt;*.cer;*.der;*.pem";
            // PKCS#12 and ZIP files are offered only when the devices report support for PKCS#12
            // upload with an RSA private key.
            if (OnvifServiceCapabilities.Get("AdvancedSecurity.PKCS12CertificateWithRSAPrivateKeyUpload", this.m_onvifBaseControl.Devices) == "true")
                dialog.Filter = "Certificate files (*.pem;*.cer;*.crt;*.der*.pfx;*.p12)|*.pem;*.cer;*.crt;*.der;*.pfx;*.p12|ZIP files (*.zip)|*.zip";
            dialog.ShowDialog();
            if (dialog.FileName == "") return;
            Certificate c = new Certificate();
            X509Certificate2 x509 = null;
            // PKCS#12 import is tried first with an empty password; each CryptographicException
            // asks for a password, and an empty or cancelled entry ends without adding anything.
            if (dialog.FileName.EndsWith(".pfx") || dialog.FileName.EndsWith(".p12"))
            {
                X509Certificate2Collection certs = new X509Certificate2Collection();
                string password = "";
                while (true)
                {
                    try
                    {
                        certs.Import(dialog.FileName, password, X509KeyStorageFlags.DefaultKeySet);
                        // The raw file is kept for upload along with the password that worked; the
                        // first certificate in the collection supplies the shown details.
                        c.Pkcs12 = File.ReadAllBytes(dialog.FileName);
                        c.Password = password;
                        x509 = certs[0];
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        StringInputDialog sid = new StringInputDialog("", trx("Please provide the password of the encrypted certificate"), trx("Password"));
                        sid.ValueMaxLength = 15;
                        sid.PasswordChar = '*';
                        if (sid.ShowDialog() != DialogResult.OK)
                        {
                            password = "";
                        }
                        else
                            password = sid.Value;
                        sid.Dispose();
                        if (password == "")
                        {
                            return;
                        }
                        continue;
                    }
                    break;
                }
            }
            else
            {
                try
                {
                    x509 = new X509Certificate2(dialog.FileName);
                }
                catch (Exception err)
                {
                    CmLog.Log(LoggingType.Error, "OnvifSettingsSecurityCertificates.ButtonAdd_Click: X509Certificate2(): " + err.Message);
                    TopMostMessageBox.Show(err.Message, trx("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            try
            {
                // Exports DER-encoded certificate data and uses the subject's simple name as
                // alias; on failure Data stays null and nothing is added.
                c.Data = x509.Export(X509ContentType.Cert);
                c.Alias = x509.GetNameInfo(X509NameType.SimpleName, false);
            }
            catch (Exception err)
            {
                TopMostMessageBox.Show(err.ToString(), trx("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (c.Data != null)
            {
                // Temporary IDs start at the current count and go up until free. Example: with
                // three certificates and "##3" already in use, the new one gets "##4".
                int n = m_certificates.Count;
                while (m_certificates.ContainsKey("##" + n.ToString())) n++;
                c.ID = "##" + n.ToString();
                m_certificates.Add(c.ID, c);
                m_treeMap.AddNode(null, c.ID, c.ID, c.ID);
                GetSlave(CIDs.Certificates).Set("AddNodes", m_treeMap.Nodes);
                GetSlave(CIDs.Certificates).Set("SelectedNodeID", c.ID);
                // Runs the selection handler directly so the detail fields show the new
                // certificate.
                OnValueChanged(GetSlave(CIDs.Certificates), CIDs.Certificates);
                m_certToAdd.Add(c);
            }
            m_onvifBaseControl.SetValueChanged(true);
        }

        /// <summary>
        /// Removes the selected certificate locally; a device certificate is queued for
        /// DeleteCertificate, and its private key, if the device reports one, for DeleteKey.
        /// </summary>
        private void Remove()
        {
            string key = m_treeMap.GetLastSelectedNodeL0Object;
            if (String.IsNullOrEmpty(key)) return;
            if (m_certificates.ContainsKey(key))
            {
                string keyid = m_certificates[key].KeyID;
                if (keyid != null && m_keys.ContainsKey(keyid) && m_keys[keyid].HasPrivatekey)
                {
                    m_keyToDelete.Add(keyid);
                    m_keys.Remove(keyid);
                }
                // A certificate still waiting for upload is just dropped from the pending adds, so
                // no delete is sent for its temporary ID.
                bool pending = m_certToAdd.Remove(m_certificates[key]);
                m_certificates.Remove(key);
                m_treeMap.RemoveNode(key);
                GetSlave(CIDs.Certificates).Set("RemoveNode", key);
                if (key != null && !pending)
                    m_certToDelete.Add(key);
            }
            m_onvifBaseControl.SetValueChanged(true);
        }

        /// <summary>
        /// Asks for subject and key type, then creates a key pair on the device at once; the
        /// certificate or signing request follows when the key is ready.
        /// </summary>
        private void Create()
        {
            CreateCertificateDialog cc = new CreateCertificateDialog();
            string val;
            // Each capability is a space-separated list. Example: "2048 4096" adds "RSA 2048" and
            // "RSA 4096".
            if (m_caps.Capabilities.TryGetValue("KeystoreCapabilities.RSAKeyLengths", out val))
                foreach (string s in val.Split(' '))
                    cc.KeySelect.Items.Add("RSA " + s);
            if (m_caps.Capabilities.TryGetValue("KeystoreCapabilities.EllipticCurves", out val))
                foreach (string s in val.Split(' '))
                    cc.KeySelect.Items.Add("ECC " + s);
            cc.KeySelect.SelectedIndex = 0;
            cc.ShowDialog();
            if (cc.DialogResult != DialogResult.OK)
                return;
            CertificateSubject cert;
            DeviceValueRequest.IAttachment tag;

            cert = new CertificateSubject();
            // Only non-empty fields are set, so empty ones are left out of the subject sent to the
            // device.
            if (cc.SubjectCN.Text != "") cert.CommonName = cc.SubjectCN.Text;
            if (cc.SubjectOU.Text != "") cert.OrganizationalUnit = cc.SubjectOU.Text;
            if (cc.SubjectO.Text != "") cert.Organization = cc.SubjectO.Text;
            if (cc.SubjectL.Text != "") cert.Locality = cc.SubjectL.Text;
            if (cc.SubjectS.Text != "") cert.StateOrProvinceName = cc.SubjectS.Text;
            if (cc.SubjectSN.Text != "") cert.SerialNumber = cc.SubjectSN.Text;

            tag = null;
            string keyId = null;
            string keyType = cc.KeySelect.Text;
            var algo = new SignatureAlgorithm();
            // ECC keys use the ECDSA with SHA-256 identifier; RSA keeps the default algorithm of
            // SignatureAlgorithm.
            if (keyType.StartsWith("ECC"))
            {
                algo.algorithm = "1.2.840.10045.4.3.2";
            }
            // Type index 1 builds a self-signed certificate request; any other choice builds a
            // PKCS#10 signing request. KeyID is still null and is set in OnKeyCreated.
            if (cc.Type.SelectedIndex == 1)
            {
                var req = new CreateSelfSignedCertificateRequest();
                req.Subject = cert;
                req.KeyID = keyId;
                req.notValidAfter = cc.To.Value;
                req.notValidBefore = cc.From.Value;
                req.SignatureAlgorithm = algo;
                tag = req;
            }
            else
            {
                var req = new CreatePKCS10CSRRequest();
                req.Subject = cert;
                req.KeyID = keyId;
                req.SignatureAlgorithm = algo;
                tag = req;
            }
            // The length is the text after "RSA ". Example: "RSA 2048" gives 2048.
            if (keyType.StartsWith("RSA") && Int32.TryParse(keyType.Substring(4), out int keyLength))
            {
                var req = new CreateRsaKeyPairRequest();
                req.KeyLength = keyLength;
                req.Alias = cc.SubjectCN.Text + "_key";
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/CreateRSAKeyPair", req, GetValueOptions(OnKeyCreated, tag)));
            }
            else if (keyType.StartsWith("ECC"))
            {
                var req = new CreateEccKeyPairRequest();
                // The curve is the second space-separated word of the chosen entry.
                req.EllipticCurve = keyType.Split(' ')[1];
                req.Alias = cc.SubjectCN.Text + "_key";
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/CreateECCKeyPair", req, GetValueOptions(OnKeyCreated, tag)));
            }
            else
                ExecuteCreateWhithKey(tag);
        }

        /// <summary>
        /// The static counter keeps a second viewer from opening while the modal certificate view
        /// is shown.
        /// </summary>
        private void ShowInfo()
        {
            if (antiRecursion > 0)
                return;
            antiRecursion++;
            X509Certificate2 x509 = GetSelectedCertificate();
            if (x509 != null)
            {
                X509Certificate2UI.DisplayCertificate(x509);
            }
            antiRecursion--;
        }

        static int antiRecursion = 0;

        /// <summary>
        /// Fills the detail fields from the selected certificate and enables Remove and Info only
        /// when something is selected.
        /// </summary>
        private void SelectedCertIndexChanged()
        {
            string key = m_treeMap.GetLastSelectedNodeL0Object;
            if (String.IsNullOrEmpty(key))
            {
                GetSlave(CIDs.Alias).ValueString = "";
                GetSlave(CIDs.IssuedBy).ValueString = "";
                GetSlave(CIDs.IssuedTo).ValueString = "";
                GetSlave(CIDs.Valid).ValueString = "";
                GetSlave(CIDs.PrivateKey).ValueString = "";
            }
            else if (m_certificates.ContainsKey(key))
            {
                var c = m_certificates[key];
                X509Certificate2 x509 = GetSelectedCertificate();
                // If the certificate data cannot be parsed, the fields keep their old values and
                // the button states are not updated.
                if (x509 == null) return;

                GetSlave(CIDs.Alias).ValueString = c.Alias;
                GetSlave(CIDs.IssuedBy).ValueString = x509.GetNameInfo(X509NameType.SimpleName, true);
                GetSlave(CIDs.IssuedTo).ValueString = x509.GetNameInfo(X509NameType.SimpleName, false);
                GetSlave(CIDs.Valid).ValueString = x509.NotBefore.ToShortDateString() + " - " + x509.NotAfter.ToShortDateString();

                string msg = null;
                // A key status is shown only when the certificate's key is known and reported with
                // a private key.
                if (c.KeyID != null && m_keys.ContainsKey(c.KeyID) && m_keys[c.KeyID].HasPrivatekey)
                    msg = m_keys[c.KeyID].KeyStatus;
                GetSlave(CIDs.PrivateKey).ValueString = msg ?? trx("No private key");

                var control = GetSlave(CIDs.SSL);
                control.ValueString = GetSslUsage(c.ID).ToString();
                // The choice list depends on the private key: with a key all four choices are
                // offered, without one only off and reference.
                control.SetAttribute("valuemap", msg != null ? SslChoiceString : SslChoiceStringPublic);
            }
            GetSlave(CIDs.Remove).AlwaysDisabled = String.IsNullOrEmpty(key);
            GetSlave(CIDs.Info).AlwaysDisabled = String.IsNullOrEmpty(key);
        }

        /// <summary>
        /// Stores the SSL selector value on the selected certificate; it takes effect in
        /// AddCertificationPathUpdates at save time.
        /// </summary>
        private void OnSSLChanged()
        {
            string key = m_treeMap.GetLastSelectedNodeL0Object;
            if (String.IsNullOrEmpty(key)) return;
            if (m_certificates.ContainsKey(key))
            {
                m_certificates[key].SslUsage = Convert.ToInt32(GetSlave(CIDs.SSL).ValueString);
            }
        }

        /// <summary>
        /// Callback for GetCertificationPath: fills the path from the response and sets each
        /// certificate's SslUsage to its position plus one.
        /// </summary>
        void UpdateCertificationPathInfo(string id, object val, ValueOptions vo)
        {
            CertificationPath path = vo.Tag as CertificationPath;
            if (val != null && val is XmlNode)
            {
                Deserializer ds = new Deserializer((val as XmlNode).FirstChild);
                path.DeserializeContent(ds);
                // Example: path [A, B, C] gives A=1, B=2 and C=3.
                for (int i = 0; i < path.CertificateIDs.Count; i++)
                {
                    Certificate cert;
                    if (m_certificates.TryGetValue(path.CertificateIDs[i], out cert))
                    {
                        cert.SslUsage = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Position plus one of the certificate in the server paths, or 0 if it is in none; if it
        /// is in several, the last match wins.
        /// </summary>
        int GetSslUsage(string certId)
        {
            int use = 0;
            foreach (CertificationPath path in m_sslPathes.Values)
            {
                for (int i = 0; i < path.CertificateIDs.Count; i++)
                {
                    if (path.CertificateIDs[i] == certId) use = i + 1;
                }
            }
            return use;
        }

        /// <summary>
        /// First server path whose leaf certificate is the given ID, or null.
        /// </summary>
        CertificationPath GetSslPath(string certId)
        {
            foreach (CertificationPath path in m_sslPathes.Values)
            {
                if (path.CertificateIDs.Count > 0 && path.CertificateIDs[0] == certId)
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the creation request that waited for the key; the response callback depends on the
        /// request type.
        /// </summary>
        void ExecuteCreateWhithKey(DeviceValueRequest.IAttachment tag)
        {
            if (tag is CreatePKCS10CSRRequest)
            {
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/CreatePKCS10CSR", tag, GetValueOptions(OnPKCS10Response)));
            }
            else if (tag is CreateSelfSignedCertificateRequest)
            {
                m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/CreateSelfSignedCertificate", tag, GetValueOptions(OnCertificateCreated)));
            }
        }

        /// <summary>
        /// On success the read replies are applied to the controls; on failure nothing changes.
        /// </summary>
        public override bool OnValuesReceived(bool successful)
        {
            if (successful)
            {
                SetReceivedValues();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Callback of the key pair request: stores the new KeyID on the waiting creation request
        /// and shows a progress dialog while the key is generated.
        /// </summary>
        void OnKeyCreated(string id, object val, ValueOptions vo)
        {
            XmlNode response = VOOnvif.Response(vo);
            if (response == null) return;
            Deserializer ds = new Deserializer(response);
            string keyid = ds.Read("KeyID");
            var estimatedTime = ds.ReadDuration("EstimatedCreationTime");
            if (vo.Tag is CreatePKCS10CSRRequest)
                (vo.Tag as CreatePKCS10CSRRequest).KeyID = keyid;
            if (vo.Tag is CreateSelfSignedCertificateRequest)
                (vo.Tag as CreateSelfSignedCertificateRequest).KeyID = keyid;
            SingleElementTokenRequest req = new SingleElementTokenRequest("tas:KeyID", keyid);
            ProgressDialog pg = new ProgressDialog(trx("Key Generation"), trx("Please wait while the device generates a unique key pair"));
            // Polls GetKeyStatus every second. Elapsed is raised on a thread-pool thread since no
            // SynchronizingObject is set, and the dialog is the tag of each poll.
            if (m_keyCreateTimer == null)
            {
                m_keyCreateTimer = new System.Timers.Timer();
                m_keyCreateTimer.Interval = 1000;
                m_keyCreateTimer.Elapsed += (o, e) =>
                {
                    m_onvifBaseControl.SaveValue(new DeviceValueRequest("onvif:/AdvancedSecurity/GetKeyStatus", req, GetValueOptions(OnKeyStatus, pg)));
                };
                m_keyCreateTimer.Start();
            }
            pg.Text = "Waiting for the completing key creation";
            // The progress maximum is the estimated creation time in whole seconds; each
            // "generating" reply advances it by one.
            pg.Maximum = (int)estimatedTime.TotalSeconds;
            pg.Tag = vo.Tag;
            // The modal dialog keeps the creation request in its Tag, which OnKeyStatus uses once
            // the key is ready.
            pg.ShowDialog();
        }

        /// <summary>
        /// Ends polling on "ok" and sends the waiting creation request; any other state or a
        /// missing response also ends polling and shows an error.
        /// </summary>
        void OnKeyStatus(string id, object val, ValueOptions vo)
        {
            // Replies that arrive after polling ended are ignored.
            if (m_keyCreateTimer == null) return;
            ProgressDialog pg = vo.Tag as ProgressDialog;
            XmlNode response = VOOnvif.Response(vo);
            if (response != null)
            {
                Deserializer ds = new Deserializer(response);
                string state = ds.Read("KeyStatus");
                switch (state)
                {
                    case "generating":
                        pg.Value++;
                        return;
                    case "ok":
                        pg.Close();
                        m_keyCreateTimer.Stop();
                        m_keyCreateTimer.Dispose();
                        m_keyCreateTimer = null;
                        pg.Dispose();
                        ExecuteCreateWhithKey(pg.Tag as DeviceValueRequest.IAttachment);
                        return;
                }
            }
            m_keyCreateTimer.Stop();
            m_keyCreateTimer.Dispose();
            m_keyCreateTimer = null;
            pg.Close();
            pg.Dispose();
            TopMostMessageBox.Show(trx("Creating keypair failed"), trx("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reloads all lists on success so the new certificate shows up.
        /// </summary>
        void OnCertificateCreated(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                TopMostMessageBox.Show("Creating self signed certificate failed!" + (string.IsNullOrEmpty(vo.ErrorMessage) ? "" : "\n" + vo.ErrorMessage), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            LoadValues();
        }

        /// <summary>
        /// Decodes the base64 signing request from the response and writes the bytes to a file the
        /// user chooses; cancelling the dialog writes nothing.
        /// </summary>
        void OnPKCS10Response(string id, object val, ValueOptions vo)
        {
            var responseNode = VOOnvif.Response(vo);
            if (vo.Error || responseNode == null)
            {
                TopMostMessageBox.Show("Creating signing request failed!" + (string.IsNullOrEmpty(vo.ErrorMessage) ? "" : "\n" + vo.ErrorMessage), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Request (*.csr)|*.csr;|All (*.*)|*.*";
            dialog.ShowDialog();
            if (dialog.FileName != "")
            {
                Deserializer ds = new Deserializer(responseNode);
                byte[] data = Convert.FromBase64String(ds.Read("PKCS10CSR"));
                File.WriteAllBytes(dialog.FileName, data);
            }
            dialog.Dispose();
        }

        /// <summary>
        /// One certificate as read from GetAllCertificates or loaded from a file; SslUsage holds
        /// its position in a server path plus one, or 0.
        /// </summary>
        public class Certificate : IDeserializedCollection
        {
            public string ID;
            public string Alias;
            public string KeyID;
            public byte[] Data;
            public int SslUsage;
            public byte[] Pkcs12;
            public string Password;
            public X509Certificate2 _Details;

            public string Key { get { return ID; } }
            /// <summary>
            /// Parsed from Data on first use and cached; stays null if Data cannot be parsed.
            /// </summary>
            public X509Certificate2 Details
            {
                get
                {
                    if (_Details == null)
                    {
                        try
                        {
                            _Details = new X509Certificate2(Data);
                        }
                        catch (Exception) { }
                    }
                    return _Details;
                }
            }

            /// <summary>
            /// The alias falls back to "Unknown"; the content is base64-decoded into Data.
            /// </summary>
            public void Deserialize(Deserializer ds)
            {
                ID = ds.Read("CertificateID");
                KeyID = ds.Read("KeyID");
                Alias = ds.Read("Alias", "Unknown");
                Data = Convert.FromBase64String(ds.Read("CertificateContent"));
            }
        }

        /// <summary>
        /// One key from GetAllKeys; only keys with HasPrivatekey set count as private keys here.
        /// </summary>
        class KeyAttribute : IDeserializedCollection
        {
            public string KeyID;
            public string Alias;
            public bool HasPrivatekey;
            public string KeyStatus;

            public string Key { get { return KeyID; } }

            public void Deserialize(Deserializer ds)
            {
                KeyID = ds.Read("KeyID");
                Alias = ds.Read("Alias", "");
                HasPrivatekey = ds.Read("hasPrivateKey", false);
                KeyStatus = ds.Read("KeyStatus", "unknown");
            }
        }

        /// <summary>
        /// A certification path, leaf certificate first; it serializes as its ID alone, which is
        /// all the GetCertificationPath request sends.
        /// </summary>
        class CertificationPath : Serializer, IDeserializedCollection
        {
            public string ID;
            public string Alias;
            public List<string> CertificateIDs = new List<string>();

            public string Key { get { return ID; } }

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:CertificationPathID", ID);
            }

            /// <summary>
            /// In the assigned certificates reply the ID is the node text itself.
            /// </summary>
            public void Deserialize(Deserializer ds)
            {
                ID = ds.Text;
            }

            /// <summary>
            /// Reads repeated CertificateID elements in order until none is left, then the optional
            /// alias.
            /// </summary>
            public void DeserializeContent(Deserializer ds)
            {
                string s;
                while ((s = ds.Read("CertificateID", null)) != null)
                {
                    CertificateIDs.Add(s);
                }
                Alias = ds.Read("Alias", null);
            }
        }

        /// <summary>
        /// Key pair request for RSA; the alias is optional.
        /// </summary>
        class CreateRsaKeyPairRequest : Serializer
        {
            public int KeyLength;
            public string Alias;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:KeyLength", KeyLength);
                if (Alias != null) Encode(sb, "tas:Alias", Alias);
            }
        }
        /// <summary>
        /// Key pair request for a named elliptic curve; the alias is optional.
        /// </summary>
        class CreateEccKeyPairRequest : Serializer
        {
            public string EllipticCurve;
            public string Alias;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:EllipticCurve ", EllipticCurve);
                if (Alias != null) Encode(sb, "tas:Alias", Alias);
            }
        }

        /// <summary>
        /// Plain certificate upload; PrivateKeyRequired is always written and false unless set.
        /// </summary>
        class UploadCertificateRequest : Serializer
        {
            public byte[] Certificate;
            public string Alias;
            public string KeyAlias;
            public bool PrivateKeyRequired;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:Certificate", Certificate);
                if (Alias != null) Encode(sb, "tas:Alias", Alias);
                if (KeyAlias != null) Encode(sb, "tas:KeyAlias", KeyAlias);
                Encode(sb, "tas:PrivateKeyRequired", PrivateKeyRequired);
            }
        }


        /// <summary>
        /// PKCS#12 upload; the alias and passphrase are sent only when set.
        /// </summary>
        class UploadCertificateWithPrivateKeyInPKCS12 : Serializer
        {
            public byte[] CertWithPrivateKey;
            public string CertificationPathAlias;
            public string Passphrase;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:CertWithPrivateKey", CertWithPrivateKey);
                if (CertificationPathAlias != null) Encode(sb, "tas:CertificationPathAlias", CertificationPathAlias);
                if (Passphrase != null) Encode(sb, "tas:Passphrase", Passphrase);
            }
        }

        class DeleteCertificateRequest : Serializer
        {
            public string CertificateID;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:CertificateID", CertificateID);
            }
        }

        /// <summary>
        /// Self-signed certificate request; KeyID must be set before sending, which OnKeyCreated
        /// does.
        /// </summary>
        class CreateSelfSignedCertificateRequest : Serializer
        {
            public CertificateSubject Subject;
            public string KeyID;
            public DateTime notValidBefore;
            public DateTime notValidAfter;
            public SignatureAlgorithm SignatureAlgorithm;

            protected override void Serialize(StringBuilder sb)
            {
                Subject.Encode(sb, "tas:Subject");
                Encode(sb, "tas:KeyID", KeyID);
                Encode(sb, "tas:notValidBefore", notValidBefore);
                Encode(sb, "tas:notValidAfter", notValidAfter);
                SignatureAlgorithm.Encode(sb, "tas:SignatureAlgorithm");
            }
        }

        /// <summary>
        /// PKCS#10 signing request; KeyID is filled in by OnKeyCreated the same way.
        /// </summary>
        class CreatePKCS10CSRRequest : Serializer
        {
            public CertificateSubject Subject;
            public string KeyID;
            public SignatureAlgorithm SignatureAlgorithm;

            protected override void Serialize(StringBuilder sb)
            {
                Subject.Encode(sb, "tas:Subject");
                Encode(sb, "tas:KeyID", KeyID);
                SignatureAlgorithm.Encode(sb, "tas:SignatureAlgorithm");
            }
        }

        /// <summary>
        /// Certificate subject; each field is written only when set.
        /// </summary>
        class CertificateSubject : Serializer
        {
            public string Organization;
            public string OrganizationalUnit;
            public string StateOrProvinceName;
            public string CommonName;
            public string SerialNumber;
            public string Locality;

            protected override void Serialize(StringBuilder sb)
            {
                if (Organization != null) Encode(sb, "tas:Organization", Organization);
                if (OrganizationalUnit != null) Encode(sb, "tas:OrganizationalUnit", OrganizationalUnit);
                if (StateOrProvinceName != null) Encode(sb, "tas:StateOrProvinceName", StateOrProvinceName);
                if (CommonName != null) Encode(sb, "tas:CommonName", CommonName);
                if (SerialNumber != null) Encode(sb, "tas:SerialNumber", SerialNumber);
                if (Locality != null) Encode(sb, "tas:Locality", Locality);
            }
        }
        /// <summary>
        /// Signature algorithm given as an OID string.
        /// </summary>
        class SignatureAlgorithm : Serializer
        {
            public const string ECDSA_SHA256 = "1.2.840.10045.4.3.2";
            public string algorithm = "1.2.840.113549.1.1.11";

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tas:algorithm", algorithm);
            }
        }

        /// <summary>
        /// Path creation request; the ID list is shared with the CertificationPath it was built
        /// from.
        /// </summary>
        class CreateCertificationPathRequest : Serializer
        {
            public CreateCertificationPathRequest_IDS CertificateIDs = new CreateCertificationPathRequest_IDS();
            public string Alias;

            protected override void Serialize(StringBuilder sb)
            {
                CertificateIDs.Encode(sb, "tas:CertificateIDs");
                if (Alias != null) Encode(sb, "tas:Alias", Alias);
            }
        }

        /// <summary>
        /// Writes one CertificateID element per ID, keeping the order of the list.
        /// </summary>
        class CreateCertificationPathRequest_IDS : Serializer
        {
            public List<string> CertificateID;

            protected override void Serialize(StringBuilder sb)
            {
                foreach (string s in CertificateID)
                {
                    Encode(sb, "tas:CertificateID", s);
                }
            }
        }

    }
}
