/*
 * Provides a dynamic layout control that discovers iSCSI LUNs for a url and password pair and
 * exposes progress or error text as lines through ValueString. LoadValues only arms a request;
 * setting the url or password attribute then calls myLoadValues. That method starts discovery
 * through IscsiLunSelectorLogic only when the control is visible, idle, armed and has both values,
 * and it skips discovery when LUNs were already found. The discovery callbacks gather the LUNs of
 * OK targets into m_luns and write target states or error texts into m_values. On creation, three
 * read-only child controls for status, size and owner are set up, the status one with a value map
 * over LUN states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Net;
using System.Text;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    #region WebDynLunInfo

    /// <summary>
    /// WebDynControl for displaying available iSCSI LUNs on our devices (VRM, VSG)
    /// </summary>
    public class WebDynLunInfo : DynControl<Object>, IDynControlGroup
    {
        #region Fields
        /// <summary>
        /// Built once on first use and shared by every instance.
        /// </summary>
        static ClassInfo m_classInfo = null;

        /// <summary>
        /// Null until the first discovery result arrives; a non-empty list makes myLoadValues skip
        /// any further discovery.
        /// </summary>
        List<SM_IscsiDevice.IscsiLun> m_luns = null;

        /// <summary>
        /// True from the start of discovery until a callback stores its result; while set, further
        /// load attempts return early.
        /// </summary>
        bool m_loading = false;
        /// <summary>
        /// Armed by LoadValues and consumed by myLoadValues, so each LoadValues call allows at most
        /// one discovery start.
        /// </summary>
        bool m_loadRequested = false;

        string m_url;
        string m_password;
        /// <summary>
        /// Lines of status or error text that ValueString joins with newlines.
        /// </summary>
        List<string> m_values = new List<string>();

        /// <summary>
        /// Child controls keyed by ControlID; AddControl ignores a second control with the same id.
        /// </summary>
        Dictionary<string, IDynControl> m_childControls = new Dictionary<string, IDynControl>();

        /// <summary>
        /// Column name in the result table for LUN state (e.g. LOCKED, UNFORMATTED)
        /// </summary>
        const string status = "Status";
        /// <summary>
        /// Column name in the result table for LUN size (in GiB)
        /// </summary>
        const string size = "Size";
        /// <summary>
        /// Column name in the result table for device's ip under which the lun is reachable
        /// </summary>
        const string owner = "Owner";
        /// <summary>
        /// Column name in the result table for LUN number
        /// </summary>
        const string lunName = "LUN";

        #endregion

        public new static string tr(string text)
        {
            return Translator.Translate("StorageManagement:Main", text);
        }

        #region ClassInfo
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                // Creation is not locked, so two threads arriving at once could each build a
                // ClassInfo, and the last assignment wins.
                m_classInfo = new ClassInfo();

                m_classInfo.SetName("luninfo");
                m_classInfo.SetProperties(DCProperties.NeedsOwnTable);
                // The desktop and web variants use the same factory, so both produce a
                // WebDynLunInfo.
                m_classInfo.createControl    = new ClassInfo.CreateControlDelegate( CreateDynControl );
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate( CreateDynControl );
            }
            return m_classInfo;
        }
        #endregion ClassInfo

        #region Constructor

        public WebDynLunInfo()
        {
        }
        #endregion Constructor

        #region Init

        public override void FinishControlCreation()
        {
            base.FinishControlCreation();

            // Runs after the base has finished, so children added earlier through AddControl are
            // found and reused.
            InitSubControls();
        }

        private void InitSubControls()
        {
            IDynControl statusControl = null;
            // A child already registered under this name, for example through cloning, is reused;
            // otherwise one is created with this control as its parent.
            if (!m_childControls.TryGetValue(status, out statusControl))
            {
                statusControl = BaseComponents.DynControlFactory.CreateDynControl<WebDynComboBox>(status, this);
            }

            IDynControl sizeControl = null;
            if (!m_childControls.TryGetValue(size, out sizeControl))
            {
                sizeControl = BaseComponents.DynControlFactory.CreateDynControl<WebDynSpinBox>(size, this);
            }

            IDynControl ownerControl = null;
            if (!m_childControls.TryGetValue(owner, out ownerControl))
            {
                ownerControl = BaseComponents.DynControlFactory.CreateDynControl<WebDynSpinBox>(owner, this);
            }

            // All three children only display discovery results, so none is editable.
            statusControl.SetAttribute("readonly", "true");
            sizeControl.SetAttribute("readonly", "true");
            ownerControl.SetAttribute("readonly", "true");

            // Add valuemap
            StringBuilder tempSb = new StringBuilder();
            // Items are joined with '|' in this fixed order; each has the form "<int
            // value>=<lowercased name>", such as "…=locked" for LOCKED.
            tempSb.Append(ValueMapItem(LunItem.LunState.READY));
            tempSb.Append('|');
            tempSb.Append(ValueMapItem(LunItem.LunState.UNFORMATED));
            tempSb.Append('|');
            tempSb.Append(ValueMapItem(LunItem.LunState.FORMATTING));
            tempSb.Append('|');
            tempSb.Append(ValueMapItem(LunItem.LunState.QUEUED));
            tempSb.Append('|');
            tempSb.Append(ValueMapItem(LunItem.LunState.UNKNOWN));
            tempSb.Append('|');
            tempSb.Append(ValueMapItem(LunItem.LunState.ERROR));
            tempSb.Append('|');
            tempSb.Append(ValueMapItem(LunItem.LunState.LOCKED));
            statusControl.SetAttribute("valuemap", tempSb.ToString());
        }

        private string ValueMapItem(LunItem.LunState state)
        {
            // The number comes from the enum's underlying value and the label from its lowercased
            // name, so renaming an enum member changes the displayed text.
            return string.Format("{0}={1}", ((int)state).ToString(), Enum.GetName(typeof(LunItem.LunState), state).ToLower());
        }
        #endregion Init

        #region Overrides
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new WebDynLunInfo();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public override void LoadValues()
        {
            // Does not discover by itself: it arms the request and reports a waiting line, and a
            // later url or password attribute change starts the work.
            m_loadRequested = true;
            m_values.Clear();
            m_values.Add("Waiting for iSCSI data");

            SendEventValueReceived();
        }

        public override void SetAttribute(string key, string val)
        {
            // Values starting with "cm:" are not stored here but still reach the base; every other
            // password or url value triggers a load attempt.
            if (!val.StartsWith("cm:"))
            {
                if (key == "password")
                {
                    m_password = val;
                    myLoadValues();
                }
                if (key == "url")
                {
                    m_url = val;
                    myLoadValues();
                }
            }

            base.SetAttribute(key, val);

        }


        /// <summary>
        /// The getter joins all lines; the setter replaces them with exactly one line.
        /// </summary>
        public override string ValueString
        {
            get
            {
                // Returns the stored values, one per line.
                return string.Join(Environment.NewLine, m_values.ToArray());
            }
            set
            {
                m_values.Clear();
                m_values.Add(value);
            }
        }

        #endregion Overrides

        #region load

        private void myLoadValues()
        {
            // The guards run in this order, and each one returns without clearing the request.
            if (!Visible)
            {
                return;
            }
            if (m_loading)
            {
                return;
            }
            if (!m_loadRequested)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_url) || m_password == null)
            {
                return;
            }


            // The request is cleared before the m_luns check. For example, after one successful
            // discovery, a new LoadValues followed by a url change consumes the request without
            // discovering again.
            m_loadRequested = false;

            if (m_luns != null && m_luns.Count > 0)
            {
                return;
            }

            m_loading = true;

            m_values.Clear();
            m_values.Add("Discovery in progress");

            // The logic object is not kept; results can arrive only through the two callbacks
            // below, which clear m_loading.
            IscsiLunSelectorLogic logic = new IscsiLunSelectorLogic(Info.IDynParentControl.IResourceView.Targets.Devices.First(),
                                             m_url,
                                             m_password,
                                             null,
                                             new SM_IscsiDevice.DiscoveryFinishedHandler(d_DiscoveryFinishedIscsi),
                                             new MicroVrmDevice.DiscoveryFinishedHandler(d_DiscoveryFinishedVRM));
        }

        void d_DiscoveryFinishedIscsi(SM_IscsiDevice.DiscoveryState success, SM_IscsiDevice d)
        {
            // Stores the targets first and only then clears m_loading, so a load attempt made
            // during the callback still returns early.
            DiscoveryFinishedISCSI(success, d.Targets);
            m_loading = false;
        }

        void d_DiscoveryFinishedVRM(SM_IscsiDevice.DiscoveryState success, MicroVrmDevice device)
        {
            DiscoveryFinishedISCSI(success, device.TargetList);
            m_loading = false;
        }

        void DiscoveryFinishedISCSI(SM_IscsiDevice.DiscoveryState success, List<SM_IscsiDevice.SM_IscsiTarget> targets)
        {
            // A fresh list is stored on every result. After a failure it stays empty, which lets a
            // later request discover again.
            m_luns = new List<SM_IscsiDevice.IscsiLun>();

            m_values.Clear();
            if (success == SM_IscsiDevice.DiscoveryState.OK)
            {
                foreach (SM_IscsiDevice.SM_IscsiTarget sm_trg in targets)
                {
                    // For example, with one OK target holding three LUNs and one target in another
                    // state, m_luns gets three entries and m_values gets that state's name.
                    if (sm_trg.State == SM_IscsiDevice.SM_IscsiTarget.TargetState.OK)
                    {
                        foreach (SM_IscsiDevice.IscsiLun sm_lun in sm_trg.Luns)
                        {
                            m_luns.Add(sm_lun);
                        }
                    }
                    else
                    {
                        m_values.Add(sm_trg.State.ToString());
                    }
                }
            }
            else
            {
                m_values.Add(tr("Could not read iSCSI device."));
                // PROTECTED adds a second line after the generic message, and ValueString shows
                // both.
                if (success == SM_IscsiDevice.DiscoveryState.PROTECTED)
                {
                    m_values.Add(tr("iSCSI device is password protected."));
                }
            }
        }

        internal static string GetInitiatorAddress( SM_IscsiDevice.IscsiLun lun )
        {
            // Parses the initiator from the LUN's StatusMsg the same way the selector dialog
            // parses its label, but returns only the resolved address. It returns "" when the LUN
            // is not locked or has no id.
            string initiator = lun.StatusMsg;

            if (initiator.Length <= 12)
            {
                return "";
            }

            if (lun.State != SM_IscsiDevice.IscsiLun.LunState.LOCKED)
            {
                return "";
            }

            //find initiator pattern
            int pos = initiator.IndexOf("vrm");
            // For example, "xvrm0a1b2c3d4e5f" yields "0A-1B-2C-3D-4E-5F", or that device's IP if a
            // known device has this MAC address.
            if (pos <= 0 || initiator.Length < pos + 3 + 12)
            {
                return "";
            }

            //extract uuid and adjust mac address
            string UUIDAddr = initiator.Substring(pos + 3, 12).ToUpper();

            char[] macAddrNew = { UUIDAddr[0],UUIDAddr[1],'-',UUIDAddr[2],UUIDAddr[3],'-',UUIDAddr[4],UUIDAddr[5],
                                '-',UUIDAddr[6],UUIDAddr[7],'-',UUIDAddr[8],UUIDAddr[9],'-',UUIDAddr[10],UUIDAddr[11] };
            string newAddr = new string(macAddrNew);

            //lookup mac address
            IDevice dev = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByMacAddress(newAddr);
            if (dev != null)
            {
                newAddr = dev.URL.IpAddress;
            }

            return newAddr;
        }

        #endregion load

        #region IDynControlGroup members

        /// <summary>
        /// Enumerator to all child controls
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            // Returns a copy, so callers may add or remove children while iterating.
            get
            { return new List<IDynControl>(m_childControls.Values); }
        }

        /// <summary>
        /// Adds a control to the control group, e.g. because the group was cloned.
        /// </summary>
        public void AddControl(IDynControl control)
        {
            // The first control registered under an id wins; later ones with the same id are
            // ignored.
            if (!m_childControls.ContainsKey(control.Info.ControlID))
            {
                m_childControls.Add(control.Info.ControlID, control);
            }
        }

        /// <summary>
        /// Removes a control from the control group, e.g. because the group was cloned.
        /// </summary>
        public void RemoveControl(IDynControl control)
        {
            // Removal is by id, so whichever control is stored under that id is removed, even if
            // it is not the instance passed in.
            if (m_childControls.ContainsKey(control.Info.ControlID))
            {
                m_childControls.Remove(control.Info.ControlID);
            }
        }

        #endregion IDynControlGroup members
    }
    #endregion WebDynLunInfo
}
