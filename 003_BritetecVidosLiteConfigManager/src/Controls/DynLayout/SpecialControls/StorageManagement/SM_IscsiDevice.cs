/*
 * Runs iSCSI target discovery through a device's RCP+ value reads and turns the XML reply into
 * targets and their LUNs. Discover first sends an authentication read when a stored auth entry
 * exists and its password differs from the given one. That reply or its error then continues into
 * DiscoverPriv, using the ip and password saved in fields. Discovery replies arrive in
 * OnValueResponse or OnError, which fill Targets through ParseXML and report through both the
 * DiscoveryFinished event and the DiscoveryFinished2 delegate. SM_IscsiTarget and IscsiLun hold
 * the parsed tree, and each LUN is linked back to its target.
 */
using System;
using System.Collections.Generic;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Net;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public class SM_IscsiDevice
    {
        const OpCode ISCSI_DISCOVERY = OpCode.ISCSI_DISCOVERY;

        /// <summary>
        /// Outcome reported to listeners. ParseXML yields OK, PROTECTED or FAIL, and a device error
        /// yields FAIL.
        /// </summary>
        public enum DiscoveryState { OK, PROTECTED, NOPWD, WRONGPWD, FAIL };
        public delegate void DiscoveryFinishedHandler(DiscoveryState success, SM_IscsiDevice device);
        public delegate void DiscoveryFinishedHandler2(DiscoveryState success, List<SM_IscsiTarget> targets);
        /// <summary>
        /// Rebuilt by each ParseXML call that gets past the basic checks. Earlier content survives
        /// a reply that is empty or has no child nodes.
        /// </summary>
        private List<SM_IscsiTarget> m_targets;

        /// <summary>
        /// Looks up display text in the "iSCSI" translation context. IscsiLun.ToString uses it.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("iSCSI", text);
        }

        public List<SM_IscsiTarget> Targets
        {
            get { return m_targets; }
        }

        IDevice m_device;
        private string m_name;
        /// <summary>
        /// Last known authentication entry. When set, it decides whether Discover needs an
        /// authentication step, and the device's authentication reply updates it.
        /// </summary>
        ConfIscsiAuth m_confIscsiAuth;

        public ConfIscsiAuth ConfIscsiAuth
        {
            get { return m_confIscsiAuth; }
            set { m_confIscsiAuth = value; }
        }

        public SM_IscsiDevice(IDevice d)
        {
            m_device = d;
            m_targets = new List<SM_IscsiTarget>();
        }

        public event DiscoveryFinishedHandler DiscoveryFinished;
        /// <summary>
        /// Public delegate field, invoked alongside the event, that passes the target list instead
        /// of the device.
        /// </summary>
        public DiscoveryFinishedHandler2 DiscoveryFinished2;

        /// <summary>
        /// Carry the discovery arguments across the asynchronous authentication round trip to
        /// DiscoverPriv.
        /// </summary>
        string m_ip = "", m_password = "";

        /// <summary>
        /// Discovery starts at once when there is no stored auth entry or the given password
        /// matches it. Otherwise an authentication read goes out first, with a default entry built
        /// from "user" and the new password. Its reply or error starts DiscoverPriv later with the
        /// saved ip and password, so in that case this method returns before discovery begins.
        /// </summary>
        public void Discover(string ip, string password)
        {
            if (m_confIscsiAuth == null)
            {
                DiscoverPriv(ip, password);
                return;
            }

            if (m_confIscsiAuth.Password == password)
            {
                DiscoverPriv(ip, password);
                return;
            }

            m_ip = ip;
            m_password = password;

            ConnectEvents();
            byte[] newAuthData = ConfIscsiAuth.CreateDefaultEntry("user", password);
            ValueOptions vo = new ValueOptions(OnValueResponse, this);
            m_device.ReadDeviceValue(OpCode.ISCSI_AUTHENTICATION, 0, newAuthData, RcppDataType.POctet, vo);
        }

        /// <summary>
        /// Sends the discovery read for ip and records ip as the name ToString returns. Both
        /// branches pass OnValueResponse as the callback.
        /// </summary>
        private void DiscoverPriv(string ip, string password)
        {
            ValueOptions vo = new ValueOptions(OnValueResponse, this);
            m_name = ip;

            ConnectEvents();

            // With a password, the request is a byte block of size 4 + password.Length: 4 address
            // bytes from ConvertArray.ToUInt32Arr, then the password bytes. Without a password,
            // the address is sent as a plain 32-bit value.
            if (password.Length > 0)
            {
                byte[] full = new byte[4 + password.Length];
                ConvertArray.Copy(ref full, 0, 4, ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(ip)));
                ConvertArray.Copy(ref full, 4, password.Length, ConvertArray.FromString(password, false));
                m_device.ReadDeviceValue(OpCode.ISCSI_DISCOVERY, 0, full, RcppDataType.POctet, vo);
            }
            else
            {
                m_device.ReadDeviceValue(OpCode.ISCSI_DISCOVERY, 0, NetUtil.GetIpAddressInt(ip), RcppDataType.TDWord, vo);
            }
        }

        private void ConnectEvents()
        {
        }

        private void DisconnectEvents()
        {
        }

        /// <summary>
        /// Dispatches device replies by tag. Errors go to OnError first. Discovery results are
        /// parsed and reported, and authentication results update the stored entry and then go on
        /// to discovery.
        /// </summary>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                OnError(id, val, vo);
                return;
            }

            if (RcppUtil.IsEqualTag(id, OpCode.ISCSI_DISCOVERY))
            {
                DisconnectEvents();
                DiscoveryState success = DiscoveryState.OK;

                // A null reply is FAIL, and string and byte[] replies are parsed as XML. A reply
                // of any other type leaves the state OK without parsing, so Targets keeps its
                // previous content.
                if (val == null)
                    success = DiscoveryState.FAIL;
                else if (val.GetType() == typeof(string))
                    success = ParseXML(val.ToString());
                else if (val.GetType() == typeof(byte[]))
                    success = ParseXML(ConvertArray.ToString(val as byte[]));

                if (DiscoveryFinished != null)
                    DiscoveryFinished(success, this);
                if (DiscoveryFinished2 != null)
                    DiscoveryFinished2(success, m_targets);
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.ISCSI_AUTHENTICATION))
            {
                DisconnectEvents();

                // The reply is read as a byte array. Discovery follows whether or not an entry is
                // stored.
                if (m_confIscsiAuth != null)
                    m_confIscsiAuth.Parse((byte[])val);

                DiscoverPriv(m_ip, m_password);
            }
        }

        /// <summary>
        /// A failed discovery reports FAIL to both listeners. A failed authentication read still
        /// goes on to discovery with the saved arguments.
        /// </summary>
        private void OnError(string id, object val, ValueOptions vo)
        {
            if (RcppUtil.IsEqualTag(id, OpCode.ISCSI_DISCOVERY))
            {
                DisconnectEvents();

                if (DiscoveryFinished != null)
                    DiscoveryFinished(DiscoveryState.FAIL, this);
                if (DiscoveryFinished2 != null)
                    DiscoveryFinished2(DiscoveryState.FAIL, m_targets);
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.ISCSI_AUTHENTICATION))
            {
                DisconnectEvents();

                DiscoverPriv(m_ip, m_password);
            }
        }

        /// <summary>
        /// Expects the node from SCUtil.GetFirstChild to contain Target elements, each with
        /// TargetName, TargetAddress and ReportLun children. ReportLun holds Volume elements with
        /// Lun, SizeMB and LockStatus. Returns OK when at least one target was collected, otherwise
        /// FAIL.
        /// </summary>
        public DiscoveryState ParseXML(string xml)
        {
            if (xml.Length == 0)
                return DiscoveryState.FAIL;

            XmlNode nodeDocument = SCUtil.GetFirstChild(xml, false);

            if (nodeDocument == null)
                return DiscoveryState.FAIL;

            if (!nodeDocument.HasChildNodes)
                return DiscoveryState.FAIL;

            // Cleared only after the reply passes the basic checks, so a rejected reply leaves the
            // previous list in place.
            m_targets.Clear();

            // Counts only Target elements, so indexes run 0, 1, 2 over targets even when other
            // elements sit between them.
            int idx = 0;

            for (int i = 0; i < nodeDocument.ChildNodes.Count; i++)
            {
                if (nodeDocument.ChildNodes[i].Name == "Target")
                {
                    SM_IscsiTarget target = new SM_IscsiTarget(idx++);

                    XmlNodeList l = nodeDocument.ChildNodes[i].ChildNodes;
                    foreach (XmlNode n in l)
                    {
                        if (n == null)
                            continue;

                        if (n.Name == "TargetName")
                            target.Name = n.InnerText;
                        else if (n.Name == "TargetAddress")
                            target.Address = n.InnerText;
                        else if (n.Name == "ReportLun")
                        {
                            // A ReportLun with a single child holds a status text; for example,
                            // <ReportLun>FAIL</ReportLun> has one text node. Anything else,
                            // including a list of Volume elements, marks the target OK.
                            if (n.ChildNodes.Count == 1)
                            {
                                string xd = n.InnerText.Trim();

                                if (xd == "FAIL")
                                {
                                    target.State = SM_IscsiTarget.TargetState.FAIL;
                                    // Skips volume parsing for this ReportLun. The target is still
                                    // added, with FAIL state and no LUNs.
                                    continue;
                                }
                                else if (xd == "PASSWORD PROTECTED")
                                {
                                    target.State = SM_IscsiTarget.TargetState.PROTECTED;
                                    // Returns at once: the protected target is not added, targets
                                    // already collected stay in the list, and later targets are
                                    // not read.
                                    return DiscoveryState.PROTECTED;
                                }
                                else
                                    target.State = SM_IscsiTarget.TargetState.OK;
                            }
                            else
                                target.State = SM_IscsiTarget.TargetState.OK;

                            XmlNodeList ln = n.ChildNodes;
                            foreach (XmlNode nn in ln)
                            {
                                if (nn == null)
                                    continue;

                                if (nn.Name == "Volume")
                                {
                                    XmlNodeList lnn = nn.ChildNodes;
                                    SM_IscsiDevice.IscsiLun lun = new SM_IscsiDevice.IscsiLun();

                                    foreach (XmlNode nnn in lnn)
                                    {
                                        if (nnn == null)
                                            continue;

                                        if (nnn.Name == "Lun")
                                            lun.Name = nnn.InnerText;
                                        else if (nnn.Name == "SizeMB")
                                            lun.SizeMB = nnn.InnerText;
                                        else if (nnn.Name == "LockStatus")
                                        {
                                            string stmsg = lun.StatusMsg = nnn.InnerText;

                                            // Matches on a case-sensitive prefix, so "Locked"
                                            // followed by any text becomes LOCKED. The full text
                                            // is kept in StatusMsg either way.
                                            if (stmsg.StartsWith("Locked"))
                                                lun.State = SM_IscsiDevice.IscsiLun.LunState.LOCKED;
                                            else if (stmsg.StartsWith("Not locked"))
                                                lun.State = SM_IscsiDevice.IscsiLun.LunState.NOTLOCKED;
                                            else if (stmsg.StartsWith("Owner"))
                                                lun.State = SM_IscsiDevice.IscsiLun.LunState.OWNER;
                                            else
                                                lun.State = SM_IscsiDevice.IscsiLun.LunState.UNKNOWN;
                                        }
                                    }

                                    // AddDisk sets the LUN's Parent, which its address and index
                                    // properties rely on.
                                    target.AddDisk(lun);
                                }
                            }
                        }
                    }

                    m_targets.Add(target);
                }
            }

            if (m_targets.Count > 0)
                return DiscoveryState.OK;

            return DiscoveryState.FAIL;
        }

        public override string ToString()
        {
            return m_name;
        }

        /// <summary>
        /// One discovered target. Idx is its position among the Target elements of the reply, and
        /// State stays UNKNOWN until a ReportLun is read.
        /// </summary>
        public class SM_IscsiTarget
        {
            public enum TargetState { FAIL, OK, PROTECTED, UNKNOWN };

            List<IscsiLun> m_disks = new List<IscsiLun>();
            TargetState m_state = TargetState.UNKNOWN;
            string m_name, m_address;
            public List<IscsiLun> Luns { get { return m_disks; } }
            public string Name { get { return m_name; } set { m_name = value; } }
            public string Address { get { return m_address; } set { m_address = value; } }
            public TargetState State { get { return m_state; } set { m_state = value; } }
            private int m_idx;
            public int Idx { get { return m_idx; } }

            internal void AddDisk(IscsiLun lun)
            {
                lun.Parent = this;
                m_disks.Add(lun);
            }

            public SM_IscsiTarget(int idx)
            {
                m_idx = idx;
            }

            public override string ToString()
            {
                return "IDX " + m_idx.ToString() + " - " + m_name;
            }
        }

        /// <summary>
        /// One volume on a target. The address-related properties read the parent target, so they
        /// need Parent set through AddDisk and an Address containing a colon.
        /// </summary>
        public class IscsiLun
        {
            public enum LunState { LOCKED, NOTLOCKED, UNKNOWN, OWNER };

            LunState m_state = LunState.UNKNOWN;
            string m_name, m_sizeMB, m_statusMsg;

            SM_IscsiTarget m_parent;
            public SM_IscsiTarget Parent { get { return m_parent; } set { m_parent = value; } }
            public LunState State { get { return m_state; } set { m_state = value; } }
            public string Name { get { return m_name; } set { m_name = value; } }
            public string SizeMB { get { return m_sizeMB; } set { m_sizeMB = value; } }
            public string StatusMsg { get { return m_statusMsg; } set { m_statusMsg = value; } }

            public override string ToString()
            {
                return tr("LUN") + " " + m_name + " - " + tr("Size") + " " + m_sizeMB + " " + tr("MB") + " - " + m_statusMsg;
            }

            /// <summary>
            /// Takes the part of the parent's Address before the first colon, so "host:port" gives
            /// "host", then converts it with NetUtil.GetIpAddressInt.
            /// </summary>
            public uint IpAddress
            {
                get
                {
                    string ip = this.Parent.Address.Substring(0, this.Parent.Address.IndexOf(':'));
                    return NetUtil.GetIpAddressInt(ip);
                }
            }

            public string IpAddressString
            {
                get
                {
                    return this.Parent.Address.Substring(0, this.Parent.Address.IndexOf(':'));
                }
            }

            public int TargetIdx { get { return this.Parent.Idx; } }

            /// <summary>
            /// Name must be a decimal number from 0 to 255; any other text makes byte.Parse throw.
            /// </summary>
            public byte LunId
            {
                get
                {
                    return byte.Parse(m_name);
                }
            }

            /// <summary>
            /// A matching test, not an ordering: true only when address, LUN id and target index
            /// all equal the descriptor's. Evaluating it can throw under the same conditions as
            /// IpAddress and LunId.
            /// </summary>
            public bool CompareTo(StorageList.StorageDescriptor d)
            {
                return (d.ipAddress == this.IpAddress) && (d.lun == this.LunId) && (d.targetIdx == this.TargetIdx);
            }
        }
    }
}
