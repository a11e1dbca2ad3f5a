/*
 * Keeps a local XML copy of a system database held on a remote server and sends reads and changes
 * for it over an RcpClient connection. The constructor builds an empty "system" root and starts a
 * login. AsyncLoginResponse checks the TLS result and the reply status, then reads the permissions
 * and backup flag and subscribes to server notifications. Writes only send requests to the server.
 * The local document changes when messageCallback applies the server's set-string notifications
 * through SetElementLocal or RemoveElementLocal, under a ReaderWriterLockSlim supplied by the
 * caller. Reply results are reported through ChangeReply and ChangeReplyO, and login results
 * through the feedback callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.Util;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

namespace Britetec.SystemData
{
    /// <summary>
    /// Client for the system database held by a server.
    /// </summary>
    public class SystemDataServerClient : ISystemDataPriv, ISystemData
    {
        /// <summary>
        /// Kinds of server this client can be connected to.
        /// </summary>
        public enum ServerTypes
        {
            /// <summary>
            /// Unknown
            /// </summary>
            unknown,
            /// <summary>
            /// VRM
            /// </summary>
            VRM,
            /// <summary>
            /// Vidos Server
            /// </summary>
            VidosServer
        }

        /// <summary>
        /// Looks up a display text under this class's name as the translation context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate(nameof(SystemDataServerClient), text);
        }

        #region Data

        /// <summary>
        /// Op code of the server notification that carries a path and value; messageCallback
        /// applies it to the local document.
        /// </summary>
        const OpCode SetStringNotification = (OpCode)0xD0051430u;
        /// <summary>
        /// Login reply status that is reported to the feedback callback as WrongPassword rather
        /// than Failed.
        /// </summary>
        const int StatusWrongPassword = 32;

        /// <summary>
        /// Local copy of the database; every query runs relative to its "system" root element.
        /// </summary>
        XmlDocument xd;
        /// <summary>
        /// Lock supplied by the constructor's caller, so the same lock can guard this document for
        /// other code that shares it.
        /// </summary>
        ReaderWriterLockSlim m_lock;

        RcpClient m_client;
        /// <summary>
        /// Id returned by subscribeMessageCallback; 0 means no subscription is active, which
        /// Disconnect checks.
        /// </summary>
        long m_messageCallbackId;
        /// <summary>
        /// Set only while an add-event request is outstanding, so add and remove requests are never
        /// sent twice in a row.
        /// </summary>
        bool m_configEventSubscribed;
        /// <summary>
        /// Set to NoAccess at every connect and on each failed login; reconnect and config-event
        /// requests are skipped while it is NoAccess.
        /// </summary>
        SCDBPermissions m_permissions;
        bool m_isBackup;

        /// <summary>
        /// Travels as the request context of an asynchronous set, so SetElementResponse can report
        /// the path and the caller's object with the reply.
        /// </summary>
        public class CTag
        {
            public string STag;
            public object OTag;

            public CTag()
            {
                STag = "";
            }

            public CTag(string sTag)
            {
                STag = sTag;
            }

            public CTag(string sTag, object oTag)
            {
                STag = sTag;
                OTag = oTag;
            }
        }
        #endregion

        #region Events

        public event Britetec.SystemData.SystemDataServerClient.ConnectionLostEvent ConnectionLost;
        public event Britetec.SystemData.DatabaseChangedEvent DatabaseChanged;
        /// <summary>
        /// The accessors discard every handler, so subscribers to this event are never called.
        /// </summary>
        public event UnitNameChangedEvent UnitNameChanged
        {
            add { }
            remove { }
        }

        public event Britetec.SystemData.SystemDataServerClient.ChangeReplyEvent ChangeReply;
        public delegate void ChangeReplyEvent(string xpath, bool success);
        public event Britetec.SystemData.SystemDataServerClient.ChangeReplyOEvent ChangeReplyO;
        public delegate void ChangeReplyOEvent(string xpath, bool success, object o);

        public event Britetec.SystemData.DBChangedByExternalEvent ExternalDatabaseChanged;

        public static event ReceivedFormatStatusEvent ReceivedFormatStatus;
        public static event ReceivedBackupStatusEvent ReceivedBackupStatus;
        public static event GetCurrentlyRunningBackupsEvent ReceivedCurrentJobsEvent;
        public delegate void ConnectionLostEvent(string message);
        public delegate void ReceivedFormatStatusEvent(FormatStatus formatStatus);
        public delegate void ReceivedBackupStatusEvent(BackupStatus backupStatus);
        public delegate void GetCurrentlyRunningBackupsEvent(object obj, RcpHeader rcpHeader, RcpInputStream input);
        public delegate void ServerConnectionChangedEvent(string newIp, string oldIp);
        public delegate void UnitNameChangedEvent(SystemDataServerClient client);
        #endregion

        #region Interface

        public bool IsBackup => m_isBackup;

        public SCDBPermissions XmlPermissions => m_permissions;

        private TrustLevel m_trustLevel;
        public TrustLevel TrustLevel => m_trustLevel;

        private ConnectionReqStatus m_connectionStatus;
        public ConnectionReqStatus ConnectionReqStatus => m_connectionStatus;

        private Url m_url = new Url();

        public enum ServerConnectionFeedbackEnum
        {
            Unknown,
            Failed,
            WrongPassword,
            Connected
        }


        public delegate void ServerConnectionFeedbackEvent(SystemDataServerClient serverClient, ServerConnectionFeedbackEnum status);

        ServerConnectionFeedbackEvent m_connectionChangedHandler;

        /// <summary>
        /// The fields are assigned before ConnectAsync because the login reply callback reads the
        /// URL and the feedback handler.
        /// </summary>
        public SystemDataServerClient(Url url, ReaderWriterLockSlim syncObject, ServerConnectionFeedbackEvent cb)
        {
            m_lock = syncObject;
            m_connectionChangedHandler = cb;
            m_url = url;
            xd = new XmlDocument();
            xd.AppendChild(xd.CreateElement("system"));
            ConnectAsync();
        }
        #endregion

        #region Internals
        void ConnectAsync()
        {
            // Runs before the permissions are reset and the client is replaced: the remove-event
            // request is sent only while permissions are not NoAccess, and it goes through the old
            // client.
            UnsubscribeToConfigEvent();
            m_permissions = SCDBPermissions.NoAccess;
            m_client = new RcpClient(m_url.URL, m_url.Credential);
            // The password is read from the secure string inside the Use callback, and the request
            // is sent from there; the login reply arrives later on AsyncLoginResponse.
            SecureStringTools.Use(m_url.SecurePassword, password =>
            {
                RcpOutputStream outStream = new RcpOutputStream();
                outStream.writeWString(m_url.Username + ":" + password);
                outStream.writeULong(0x300);
                m_client.sendRequest(0, OpCode.CMDCONNECT, outStream, AsyncLoginResponse, null);
            });
        }

        /// <summary>
        /// Handles the login reply in a fixed order: certificate check, reply status, payload
        /// fields, then subscriptions. Each failure path sets NoAccess and reports through the
        /// feedback callback before returning.
        /// </summary>
        void AsyncLoginResponse(object o, RcpHeader hdr, RcpInputStream ins)
        {
            var serverCertificates = RcppClientCertificateExtension.GetRemoteCertificates(m_client);
            var sslPolicyErrors = CMSecurity.GetSslPolicyErrors(serverCertificates.FirstOrDefault(), new[] { m_url.IpAddress, m_url.Host, m_url.DomainName });
            ITLS device = null;
            m_connectionStatus = CMSecurity.EncryptionPassed(
                m_url.URL, serverCertificates.FirstOrDefault(),
                serverCertificates, sslPolicyErrors, device, out m_trustLevel, out var pin);
            // Any status below CompleteOK rejects the connection before the reply status or
            // payload is read.
            if (m_connectionStatus < ConnectionReqStatus.CompleteOK)
            {
                m_permissions = SCDBPermissions.NoAccess;
                m_connectionChangedHandler(this, ServerConnectionFeedbackEnum.Failed);
                return;
            }
            if (hdr.status != 0)
            {
                m_permissions = SCDBPermissions.NoAccess;
                var status = (hdr.status == StatusWrongPassword) ? ServerConnectionFeedbackEnum.WrongPassword : ServerConnectionFeedbackEnum.Failed;
                m_connectionChangedHandler(this, status);
                return;
            }

            ServerConnectionFeedbackEnum connectStatus = ServerConnectionFeedbackEnum.Unknown;
            string connectMsg = "";

            // Payload fields are optional and positional. The third is the backup flag and the
            // fifth is the permission name. A short payload leaves the later values at their
            // defaults.
            try
            {
                string versionString = "";
                if (ins.available() > 0)
                {
                    versionString = ins.readWString(); // Not used
                }
                if (ins.available() > 0)
                {
                    versionString = ins.readWString(); // Not used
                }
                if (ins.available() > 0)
                {
                    connectMsg = ins.readWString();
                }
                if (ins.available() > 0)
                {
                    versionString = ins.readWString(); // Not used
                }
                if (ins.available() > 0)
                {
                    string e = ins.readWString();
                    // An empty or unknown permission name gives NoAccess, so the connection stays
                    // read-blocked rather than failing.
                    if (string.IsNullOrEmpty(e) || !Enum.TryParse<SCDBPermissions>(e, out m_permissions))
                    {
                        m_permissions = SCDBPermissions.NoAccess;
                    }
                }
                connectStatus = ServerConnectionFeedbackEnum.Connected;
            }
            catch (Exception)
            {
                connectStatus = ServerConnectionFeedbackEnum.Failed;
            }
            m_isBackup = false;
            // The backup flag may be sent as a number or a word. For example, "1" gives true, "0"
            // gives false, "True" is lowered to "true" and gives true, and "yes" gives false.
            if (!string.IsNullOrEmpty(connectMsg))
            {
                int val = 0;
                if (!int.TryParse(connectMsg, out val))
                {
                    if (!bool.TryParse(connectMsg.ToLower(), out m_isBackup))
                    {
                        m_isBackup = false;
                    }
                }
                else
                {
                    m_isBackup = val != 0;
                }
            }
            if (connectStatus == ServerConnectionFeedbackEnum.Connected)
            {
                // Locked on this so the subscription id is not written while Disconnect or a
                // waiting SetElement holds the same lock.
                lock (this)
                {
                    m_messageCallbackId = m_client.subscribeMessageCallback(this.messageCallback, null, getEvents());
                }
            }
            // The add-event request is sent only when the parsed permissions are not NoAccess.
            SubscribeToConfigEvent();
            m_connectionChangedHandler(this, connectStatus);
        }

        /// <summary>
        /// Throws XmlException unless exactly one node matches. RequestLease uses that exception to
        /// test whether a lease node exists.
        /// </summary>
        string GetElement(String path)
        {
            m_lock.EnterReadLock();
            string returnValue = string.Empty;
            try
            {
                XmlNodeList nodes = xd.DocumentElement.SelectNodes(path);
                if (nodes.Count != 1)
                {
                    throw new XmlException();
                }
                returnValue = nodes.Item(0).InnerXml;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null rather than throwing when zero or several nodes match.
        /// </summary>
        public XmlElement GetElementAsNode(string path)
        {
            XmlElement element = null;
            m_lock.EnterReadLock();
            try
            {
                XmlNodeList nodes = xd.DocumentElement.SelectNodes(path);
                if (nodes.Count == 1)
                {
                    element = nodes.Item(0) as XmlElement;
                }
            }
            finally
            {
                m_lock.ExitReadLock();
            }
            return element;
        }

        /// <summary>
        /// Sets ok to false and returns an empty string when zero or several nodes match, and sets
        /// ok to true with the node's inner XML otherwise.
        /// </summary>
        public string GetElement(string path, ref bool ok)
        {
            m_lock.EnterReadLock();

            string returnValue = string.Empty;
            try
            {
                XmlNodeList nodes = xd.DocumentElement.SelectNodes(path);
                if (nodes.Count != 1)
                {
                    ok = false;
                    return returnValue;
                }
                ok = true;
                returnValue = nodes.Item(0).InnerXml;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
            return returnValue;
        }

        /// <summary>
        /// The bool overloads return true as soon as the request is sent; the server's answer comes
        /// later through ChangeReply.
        /// </summary>
        public bool SetElement(string path, string value)
        {
            SetElement(path, value, false);
            return true;
        }

        public bool SetElement(string path, string value, object oTag)
        {
            SetElement(path, value, false, oTag);
            return true;
        }

        public bool SetElement(string path, string value, bool wait)
        {
            SetElement(path, value, wait, null);
            return true;
        }

        /// <summary>
        /// Only sends a set request. The local document is not touched here and changes when the
        /// server's notification is handled.
        /// </summary>
        public void SetElement(string path, string value, bool wait, object oTag)
        {
            if (CmLog.Active.HasFlag(LoggingCategory.ContentDatabase))
            {
                CmLog.Log(LoggingCategory.Database, $"SystemDataServerClient.SetElement: Path=\"{path}\", value=\"{value}\"");
            }
            RcpOutputStream outStream = new RcpOutputStream();
            RcpInputStream inStream = new RcpInputStream();

            outStream.writeWString(path);
            outStream.writeWString(value);
            // With wait, the call blocks on the reply stream while holding the lock on this.
            // Without wait, the reply goes to SetElementResponse together with a CTag.
            if (wait)
            {
                lock (this)
                {
                    m_client.sendRequest(0, OpCode.CMDSETSTR, outStream, inStream);
                    inStream.wait();
                }
            }
            else
            {
                m_client.sendRequest(0, OpCode.CMDSETSTR, outStream, SetElementResponse, new CTag(path, oTag));
            }
        }

        /// <summary>
        /// A missing context becomes an empty CTag, so ChangeReply gets an empty path. ChangeReplyO
        /// is raised only when the caller passed an object. Success means reply status 0.
        /// </summary>
        private void SetElementResponse(object o, RcpHeader hdr, RcpInputStream ins)
        {
            CTag tag = null;
            if (o != null)
            {
                tag = (CTag)o;
            }
            if (tag == null)
            {
                tag = new CTag();
            }
            bool bok = false;
            if (hdr.status == 0)
            {
                bok = true;
            }
            if (ChangeReply != null)
            {
                ChangeReply(tag.STag, bok);
            }
            if (ChangeReplyO != null && tag.OTag != null)
            {
                ChangeReplyO(tag.STag, bok, tag.OTag);
            }
        }

        /// <summary>
        /// Applies a server change to the local document under the write lock, creating missing
        /// path nodes, then raises DatabaseChanged after the lock is released. A null value removes
        /// the path instead.
        /// </summary>
        internal void SetElementLocal(string path, string value)
        {
            List<Britetec.SystemData.Callback> cb = new List<Callback>();

            if (value == null)
            {
                RemoveElementLocal(path);
                return;
            }

            m_lock.EnterWriteLock();
            try
            {
                XmlNode node;
                XmlNodeList nodes = xd.DocumentElement.SelectNodes(path);
                // Several matches throw before anything is changed.
                if (nodes.Count > 1)
                {
                    throw new XmlException();
                }
                if (0 == nodes.Count)
                {
                    node = createPath(path);
                }
                else
                {
                    node = nodes.Item(0);
                }
                // A value that starts with the node's own tag is merged into the node instead of
                // being nested in it. For example, if the node is <camera id="1" name="a"> and the
                // value is "<camera id='2'>x</camera>", name is removed, id becomes 2 and the
                // inner XML becomes x.
                if (value.StartsWith("<" + node.Name) && node is XmlElement)
                {
                    XmlElement el = node as XmlElement;
                    XmlDocumentFragment fm = xd.CreateDocumentFragment();
                    fm.InnerXml = value;
                    XmlElement fmel = fm.SelectSingleNode(node.Name) as XmlElement;
                    if (fmel != null)
                    {
                        #region Remove attributes that do not appear in the input XML
                        List<string> attributesToRemove = new List<string>();
                        foreach (XmlAttribute attribute in el.Attributes)
                        {
                            if (!fmel.HasAttribute(attribute.Name))
                                attributesToRemove.Add(attribute.Name);
                        }
                        foreach (var attribute in attributesToRemove)
                        {
                            el.RemoveAttribute(attribute);
                        }
                        #endregion
                        foreach (XmlAttribute attribute in fmel.Attributes)
                        {
                            el.SetAttribute(attribute.Name, attribute.Value);
                        }
                        el.InnerXml = fmel.InnerXml;
                    }
                    fm.RemoveAll();
                    fm = null;
                }
                else
                {
                    // Any other value replaces the node's content.
                    node.InnerXml = value;
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            foreach (Britetec.SystemData.Callback cbe in cb)
            {
                cbe(path, value, this);
            }
            if (DatabaseChanged != null)
            {
                DatabaseChanged(path, value);
            }
        }

        public bool RemoveElement(string path)
        {
            // "<delete>" is the marker that messageCallback turns into a local removal when the
            // server echoes it back.
            SetElement(path, "<delete>");
            return true;
        }

        public bool RemoveElement(string path, object oTag)
        {
            SetElement(path, "<delete>", false, oTag);
            return true;
        }

        /// <summary>
        /// Removes every matching node, so zero matches do nothing, and then raises DatabaseChanged
        /// with a null value.
        /// </summary>
        void RemoveElementLocal(string path)
        {
            m_lock.EnterWriteLock();
            try
            {
                XmlNodeList nodes = xd.DocumentElement.SelectNodes(path);
                foreach (XmlNode node in nodes)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            if (DatabaseChanged != null)
            {
                DatabaseChanged(path, null);
            }
        }

        /// <summary>
        /// Creates the last path step under its parent, creating missing parents by recursion
        /// first. The path needs at least one '/'; with none, LastIndexOf gives -1 and Substring
        /// throws.
        /// </summary>
        XmlNode createPath(string path)
        {
            m_lock.EnterWriteLock();
            XmlNode node;
            try
            {
                XmlElement node2;

                int pos = path.LastIndexOf('/');
                string head = path.Substring(0, pos);
                XmlNodeList l = xd.DocumentElement.SelectNodes(head);
                if (l.Count == 0)
                {
                    node2 = createPath(head) as XmlElement;
                }
                else
                {
                    node2 = (XmlElement)l.Item(0);
                }
                string tail = path.Substring(pos + 1);
                int i = tail.IndexOf('[');
                string[] st = new string[3];
                // A step such as "b[@id='x']" is split on the characters []=@"' into "b", "",
                // "id", "", "x", "]". That makes st[2] the attribute name and st[4] its value.
                if (i >= 0 && tail[i + 1] == '@')
                {
                    st = tail.Split("[]=@\"'".ToCharArray(), 6);
                    tail = st[0];
                }
                // A final step "@name" creates an empty attribute on the parent and returns it
                // instead of an element.
                if (tail.StartsWith("@"))
                {
                    tail = tail.Substring(1);
                    XmlAttribute attrib = xd.CreateAttribute(tail);
                    node2.SetAttributeNode(attrib);
                    return attrib;
                }
                else
                {
                    node = xd.CreateElement(tail);
                    if (i >= 0)
                    {
                        // assume one parameter
                        XmlAttribute attrib = xd.CreateAttribute(st[2]);
                        attrib.Value = st[4];
                        if (node is XmlElement)
                        {
                            (node as XmlElement).SetAttributeNode(attrib);
                        }
                    }
                    node2.AppendChild(node);
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            return node;
        }

        public void Logout()
        {
            Disconnect();
        }

        /// <summary>
        /// Runs for each subscribed notification. Any exception is logged to the console and
        /// swallowed, so a bad payload does not reach the RcpClient.
        /// </summary>
        public void messageCallback(object ob, RcpHeader hdr, RcpInputStream payload)
        {
            try
            {
                switch (hdr.opCode)
                {
                    case SetStringNotification:
                        String path = payload.readWString();
                        String value = payload.readWString();
                        if (value != "<delete>")
                        {
                            SetElementLocal(path, value);
                        }
                        else
                        {
                            RemoveElementLocal(path);
                        }
                        // When the client owns a changed lease, it stores a local renewal time at
                        // three quarters of the lease duration. For example, a duration of 60
                        // gives 45 seconds, and 10 gives 7, since the cast truncates 7.5.
                        if (path.EndsWith("lease"))
                        {
                            if (RequestLease(path, false) == LeaseState.Owner)
                            {
                                // Throws if duration is missing or not a number; the catch below
                                // logs and drops it.
                                int timeout = ((int)(int.Parse(GetElement(path + "/duration")) * 0.75));
                                DateTime t = DateTime.Now;
                                t = t.AddSeconds(timeout);
                                long timestamp = t.ToFileTimeUtc();
                                SetElementLocal(path + "/localexp", timestamp.ToString());
                            }
                        }
                        break;

                    case OpCode.CMDDISCONNECT:
                        FireConnectionLost(tr("Connection to server lost."));
                        // Reconnects only after a session that had access. ConnectAsync resets the
                        // permissions to NoAccess, so a failed login does not retry in a loop.
                        if (m_permissions != SCDBPermissions.NoAccess)
                        {
                            ConnectAsync();
                        }
                        break;

                    case OpCode.CMD_NotifyFormatStatus:
                        if (ReceivedFormatStatus is null)
                            break;

                        var formatStatus = new FormatStatus(ob, hdr, payload);
                        ReceivedFormatStatus(formatStatus);
                        break;
                    case OpCode.CMD_NotifyBackupStatus:
                        // The status is parsed from the payload even when no handler is attached.
                        var backupStatus = new BackupStatus(hdr, payload);
                        if (ReceivedBackupStatus is null)
                            break;

                        ReceivedBackupStatus(backupStatus);
                        break;
                    case OpCode.CMD_GetCurrentlyRunningBackups:
                        if (ReceivedCurrentJobsEvent is null)
                            break;
                        ReceivedCurrentJobsEvent(ob, hdr, payload);
                        break;
                } // switch
            }
            catch (Exception exc)
            {
                Logger.Console("SystemDataServerClient.messageCallback: " + exc.Message);
            }
        }

        /// <summary>
        /// Finds the lease state from the local copy. A missing lease node counts as Owner. An
        /// owner equal to the login user counts as Owner, any other owner as Occupied, and a
        /// missing owner as Free.
        /// </summary>
        public LeaseState RequestLease(string path, bool exclusive)
        {
            if (!path.EndsWith("/lease"))
            {
                path += "/lease";
            }
            try
            {
                GetElement(path); // Check existence
            }
            catch (XmlException)
            {
                return LeaseState.Owner;
            }

            LeaseState state;

            try
            {
                string owner = GetElement(path + "/owner");
                if (owner == m_url.Username)
                {
                    state = LeaseState.Owner;
                }
                else
                {
                    state = LeaseState.Occupied;
                }
            }
            catch (XmlException)
            {
                state = LeaseState.Free;
            }

            try
            {
                // With exclusive, an empty value is sent to the lease path when no local renewal
                // time exists or it has passed. The local time is then pushed 5 seconds ahead, so
                // the request is repeated at most every 5 seconds until the server's notification
                // sets a longer time.
                if (exclusive)
                {
                    try
                    {
                        String lx = GetElement(path + "/localexp");
                        long l = long.Parse(lx);

                        if (l < DateTime.Now.ToFileTimeUtc())
                        {
                            SetElement(path, "", false);
                            SetElementLocal(path + "/localexp", DateTime.Now.AddSeconds(5).ToFileTimeUtc().ToString());
                        }
                    }
                    catch (XmlException)
                    {
                        SetElement(path, "", false);
                        SetElementLocal(path + "/localexp", DateTime.Now.AddSeconds(5).ToFileTimeUtc().ToString());
                    }
                }
            }
            catch (XmlException)
            {

            }

            // Returns the state found before any exclusive request was sent.
            return state;
        }

        /// <summary>
        /// Use xml in a actiondelegate and make sure that no one else uses it as well.
        /// This will make a copy of the xml and give it to the action:
        /// <para>Only use the copy outside the action as it will invoke a new copy</para>
        /// </summary>
        [Obsolete("Use this method for testing replace as soon as possible")]
        public void SecureUseXmlstring(Action<string> action)
        {
            if (xd != null)
            {
                string s;
                m_lock.EnterReadLock();
                try
                {
                    // Only the string snapshot is taken under the read lock. The action runs after
                    // the lock is released, so it may take the lock itself.
                    s = xd.OuterXml;
                }
                finally
                {
                    m_lock.ExitReadLock();
                }
                action(s);
            }
        }

        OpCode[] getEvents()
        {
            return new OpCode[] {
                OpCode.CMD_NotifyFormatStatus,
                    OpCode.CMD_NotifyBackupStatus,
                    SetStringNotification,
                    OpCode.CMD_NotifyFormatStatus,
                    OpCode.CMD_GetCurrentlyRunningBackups,
                    OpCode.CMDDISCONNECT
            };
        }

        /// <summary>
        /// Locked on this so the unsubscribe cannot interleave with the subscription made in
        /// AsyncLoginResponse.
        /// </summary>
        void Disconnect()
        {
            lock (this)
            {
                if (m_messageCallbackId != 0)
                {
                    m_client?.unsubscribeMessageCallback(m_messageCallbackId);
                    m_messageCallbackId = 0;
                }
                UnsubscribeToConfigEvent();
                m_client?.disconnect();
            }
        }

        #region Event Subscription
        void UnsubscribeToConfigEvent()
        {
            if (m_configEventSubscribed)
            {
                // The flag is cleared even when no request is sent, which happens when permissions
                // are already NoAccess.
                m_configEventSubscribed = false;
                if (m_permissions != SCDBPermissions.NoAccess)
                {
                    RcpOutputStream outStream = new RcpOutputStream();
                    outStream.writeWString("00000300"); // Path
                    m_client.sendRequest(0, OpCode.CMDREMEVENT, outStream);
                }
            }
        }
        void SubscribeToConfigEvent()
        {
            if (!m_configEventSubscribed && m_permissions != SCDBPermissions.NoAccess)
            {
                m_configEventSubscribed = true;
                RcpOutputStream outStream = new RcpOutputStream();
                outStream.writeWString("00000300"); // Path
                m_client.sendRequest(0, OpCode.CMDADDEVENT, outStream);
            }
        }
        #endregion

        private void FireConnectionLost(string info)
        {
            ConnectionLost?.Invoke(info);
        }
        #endregion
    }
}
