/*
 * Shows one device's virtual mask settings as one tab per video input, each tab hosting a
 * VirtualMasksPage, and coordinates the device reads and writes. LoadValues picks the first target
 * device, builds the tabs once, issues BiCom reads and counts them. SetValue routes each reply to
 * the selected page, and CheckReceive initializes the GUI once every reply or error has arrived.
 * SaveValues lets each page send its writes through SendValue, and ValueWritten, RWError and
 * CheckSaveStatus count the confirmations the same way. The counters are shared across these
 * calls, and a frozen parent makes most entry points return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VirtualMasksControl : UserControl
    {
        /// <summary>
        /// Exposed through SharedValues; its Device is cleared and reassigned on every LoadValues.
        /// </summary>
        VMSharedValues m_sharedValues = new VMSharedValues();
        /// <summary>
        /// Holds the last orientation read from the device. It is only requested when
        /// m_checkOrientation is set, and InitGUI locks the control when it is 1 or holds multiple
        /// values.
        /// </summary>
        Collections.ValueContainer.UInt16ValueContainer m_orientation = new Collections.ValueContainer.UInt16ValueContainer();
        /// <summary>
        /// Pages keyed by video input number, the same number stored in each tab's Tag.
        /// </summary>
        Dictionary<int, VirtualMasksPage> m_pages = new Dictionary<int, VirtualMasksPage>();

        internal VirtualMasks m_parent;

        System.ComponentModel.IContainer components = null;
        TabControl m_tabControl;

        public VMSharedValues SharedValues
        {
            get { return m_sharedValues; }
        }

        public IDynControl IDynControl
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Looks up text in the VirtualMasks translation context.
        /// </summary>
        string tr(string text)
        {
            return Translator.Translate("VirtualMasks", text);
        }

        public VirtualMasksControl(VirtualMasks parent)
        {
            InitializeComponent();
            ((m_tabControl as FlatTabControl.FlatTabControl)).UseWindowDefBG = true;
            Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            m_parent = parent;
        }

        /// <summary>
        /// Runs once all expected reads have arrived. With orientation checking on, a value of 1 or
        /// a multiple value locks the parent and returns before any page is initialized, although
        /// Enabled is already true.
        /// </summary>
        void InitGUI()
        {
            Enabled = true;

            if (m_checkOrientation)
            {
                if (m_orientation.MultipleValue || m_orientation.Value == 1)
                {
                    m_parent.LockControl("");
                    return;
                }
            }

            foreach (KeyValuePair<int, VirtualMasksPage> kvp in m_pages)
            {
                kvp.Value.InitGUI();
            }

            // show the selected page
            if (m_pages.ContainsKey(GetSelectedPageID()))
            {
                m_pages[GetSelectedPageID()].Activate(true);
            }
        }

        /// <summary>
        /// Builds one tab and one page per video input, numbered from 1. For example, four inputs
        /// give tabs Video 1 to Video 4 with tags 1 to 4. A single input gets the plain label
        /// Video, and a count of zero adds nothing.
        /// </summary>
        void CreateTabPages()
        {
            // Get the number of video inputs
            int idx = 1;
            int count = m_sharedValues.Device.Capabilities.VideoInputCount;

            // This device type always gets a single tab, whatever input count it reports.
            if (m_sharedValues.Device.Type == Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_X16_XF_E)
                count = 1;

            for (int i = idx; i <= count; i++)
            {
                // Add a tab for each video input
                TabPage tabPage = new TabPage();
                tabPage.Location = new System.Drawing.Point(4, 22);
                tabPage.Name = "Video" + i.ToString();
                tabPage.Padding = new System.Windows.Forms.Padding(3);
                tabPage.Size = new System.Drawing.Size(561, 484);
                tabPage.TabIndex = i;
                if (count < 2)
                {
                    tabPage.Text = tr("Video");
                }
                else
                {
                    tabPage.Text = string.Format(tr("Video {0}"), i);
                }
                tabPage.UseVisualStyleBackColor = true;
                // GetSelectedPageID unboxes this tag as an int, so it has to stay an int.
                tabPage.Tag = i;
                m_tabControl.Controls.Add(tabPage);

                VirtualMasksPage virtualMasksPage = new VirtualMasksPage(this, i);
                virtualMasksPage.Dock = System.Windows.Forms.DockStyle.Fill;
                tabPage.Controls.Add(virtualMasksPage);

                m_pages.Add(i, virtualMasksPage);
            }
        }

        #region Load Values
        /// <summary>
        /// Counters for the current read or save round. CheckReceive and CheckSaveStatus set the
        /// expected count to -1 when a round finishes, so later replies can't complete it again.
        /// </summary>
        int m_valuesToReceive = 0;
        int m_receivedCount = 0;
        int m_valuesToSave = 0;
        int m_savedCount = 0;
        int m_rwErrorCount = 0;
        /// <summary>
        /// Stays false while requests are being issued, so replies that arrive before the last
        /// request is sent can't finish the round early.
        /// </summary>
        bool m_sendRequestDone = false;

        public void LoadValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            // Stays disabled until InitGUI runs after a successful read round; the error path
            // leaves the control disabled.
            Enabled = false;
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwErrorCount = 0;
            m_sharedValues.Device = null;

            // Only the first target device is used.
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.Count() >= 1)
            {
                m_sharedValues.Device = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.First();
            }

            // Without a device the control stays disabled and no reads are sent.
            if (m_sharedValues.Device == null)
            {
                return;
            }

            // Tabs are built only on the first load that finds a device; later loads reuse them.
            if (m_pages.Count == 0)
            {
                CreateTabPages();
            }

            // These device types also need the orientation value read before the masks can be
            // shown.
            m_checkOrientation = false;
            switch (m_sharedValues.Device.Type)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_X1600_XFM4:              // (33554473u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_XF_E_H264:               // (33554497u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_XS_E_H264:               // (33554498u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_XF_E_H264_MASTER:        // (33554501u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_X1600_4000_XFM4:         // (33554506u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_X1600_4000_XFM4_SYNC:    // (33554509u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VIP_X1600_4000_XFM2_SYNC:    // (33554514u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VideoJet_Pro:                // (33554765u),
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSmartNode8:                 // (33555021u)
                    m_checkOrientation = true;
                    break;
            }

            m_sendRequestDone = false;

            // Each read raises the expected count before it is sent; with orientation checking the
            // count reaches 2.
            m_valuesToReceive++;
            m_sharedValues.Device.ReadBiComValue("bicom:0008024001us", m_parent.GetValueOptions("bicom:0008024001us"));

            if (m_checkOrientation)
            {
                m_valuesToReceive++;
                m_sharedValues.Device.ReadBiComValue("bicom:0006011A01us", m_parent.GetValueOptions("bicom:0006011A01us"));
            }

            m_sendRequestDone = true;

            // Switches the device into config mode; SetConfigMode writes only when the mode
            // changes.
            SetConfigMode(true);

            // Handles replies that already arrived while the requests were being sent.
            CheckReceive();
        }

        public void SaveValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            Enabled = false;
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_sendRequestDone = false;

            // Each page sends its values through SendValue, which counts them in m_valuesToSave.
            foreach (KeyValuePair<int, VirtualMasksPage> kvp in m_pages)
            {
                kvp.Value.SaveValues();
            }

            m_sendRequestDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Counts the command as a pending save item, then dispatches it by prefix to
        /// ReadBiComValue or ReadDeviceValue.
        /// </summary>
        public void SendValue(string cmd)
        {
            m_valuesToSave++;
            if (cmd.StartsWith("bicom:"))
            {
                m_sharedValues.Device.ReadBiComValue(cmd, m_parent.GetValueOptions(cmd));
            }
            else if (cmd.StartsWith("rcpp:"))
            {
                m_sharedValues.Device.ReadDeviceValue(cmd, m_parent.GetValueOptions(cmd));
            }
        }

        /// <summary>
        /// Write counterpart of the overload above: counts the command toward m_valuesToSave and
        /// writes val according to the prefix.
        /// </summary>
        public void SendValue(string cmd, object val)
        {
            m_valuesToSave++;
            if (cmd.StartsWith("bicom:"))
            {
                m_sharedValues.Device.WriteBiComValue(cmd, val, m_parent.GetValueOptions(cmd));
            }
            else if (cmd.StartsWith("rcpp:"))
            {
                m_sharedValues.Device.WriteDeviceValue(cmd, val, m_parent.GetValueOptions(cmd));
            }
        }
        #endregion

        #region Handle Values
        bool m_init = false;

        public void SetValue(string id, object val, Utility.ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            // While this is set, SetValueChanged ignores changes made as the reply is applied.
            m_init = true;

            // Replies go only to the selected page. With no selection the ID is -1, nothing is
            // counted, but CheckReceive still runs.
            if (m_pages.ContainsKey(GetSelectedPageID()))
            {
                // A page returning true has used the value, which counts as one received reply.
                if (m_pages[GetSelectedPageID()].SetValue(id, val, vo))
                    m_receivedCount++;

                // Mask position ids are treated as write confirmations: they go to ValueWritten
                // and skip CheckReceive.
                if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegExVMmaskPositionW.Match(id).Success)
                {
                    ValueWritten(id);
                    m_init = false;
                    return;
                }
                else if (id == "bicom:0006011A01us")
                {
                    // The orientation reply counts even if its value is null or can't be
                    // converted; in those cases m_orientation keeps its previous value.
                    m_receivedCount++;
                    if (val != null)
                    {
                        try
                        {
                            m_orientation.Value = Convert.ToUInt16(val);
                        }
                        catch { }
                    }
                }
            }
            m_init = false;
            CheckReceive();
        }

        public void ValueWritten(string id)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            if (id == "bicom:0008028003us")
                return;        //  this bicom value is not part of the Virtual Mask > no reason to execute the following code

            m_savedCount++;
            CheckSaveStatus();
        }

        public void RWError(string id, Utility.ValueOptions vo)
        {
            // Errors count toward whichever round is still open; a finished round has its expected
            // count at -1 and is skipped.
            m_rwErrorCount++;
            m_parent.AddErrorMessage(vo.ErrorMessage);
            if (m_valuesToReceive > 0)
                CheckReceive();
            if (m_valuesToSave > 0)
                CheckSaveStatus();
        }

        public void Freeze(bool on)
        {
            // Freezing leaves config mode and deactivates the selected page; unfreezing does the
            // reverse.
            SetConfigMode(!on);
            if (m_pages.ContainsKey(GetSelectedPageID()))
            {
                m_pages[GetSelectedPageID()].Activate(!on);
            }
        }

        public void Reset()
        {
            // m_init is set so that page resets don't mark the parent as changed through
            // SetValueChanged.
            m_init = true;
            m_valuesToReceive = 0;
            m_receivedCount = 0;
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_orientation.Reset();
            m_checkOrientation = false;

            foreach (KeyValuePair<int, VirtualMasksPage> kvp in m_pages)
            {
                kvp.Value.Reset();
            }
            m_init = false;
        }
        #endregion

        #region Check return values
        /// <summary>
        /// Example: two reads are issued, and one reply and one error arrive. The first test, 1 ==
        /// 2, is false. The second, 1 + 1 == 2, is true, so the error path runs and the GUI is not
        /// initialized.
        /// </summary>
        void CheckReceive()
        {
            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone)
            {
                m_receivedCount = 0;
                m_valuesToReceive = -1;
                InitGUI();
                m_parent.SendEventValueReceived();
            }
            else if ((m_receivedCount + m_rwErrorCount) == m_valuesToReceive && m_sendRequestDone)
            {
                m_receivedCount = 0;
                m_valuesToReceive = -1;
                m_parent.ReadWriteError = true;
                m_parent.SetErrorMessageInGroup();
            }
        }

        /// <summary>
        /// Uses the same scheme as CheckReceive but for saves; success raises the parent's saved
        /// event.
        /// </summary>
        public void CheckSaveStatus()
        {
            if (m_savedCount == m_valuesToSave && m_sendRequestDone)
            {
                m_savedCount = 0;
                m_valuesToSave = -1;
                m_parent.SendEventValueSaved();
            }
            else if ((m_savedCount + m_rwErrorCount) == m_valuesToSave && m_sendRequestDone)
            {
                m_savedCount = 0;
                m_valuesToSave = -1;
                m_parent.ReadWriteError = true;
                m_parent.SetErrorMessageInGroup();
            }
        }
        #endregion

        #region Other
        /// <summary>
        /// Marks the parent as changed, except while m_init is set during SetValue or Reset.
        /// </summary>
        public void SetValueChanged()
        {
            if (m_init)
                return;
            m_parent.IsValueChanged = true;
        }

        bool m_configMode = false;
        bool m_checkOrientation = false;

        /// <summary>
        /// Writes the config mode flag only when the mode changes and a device is present.
        /// ValueWritten ignores this id's confirmation, so it never counts as a save.
        /// </summary>
        void SetConfigMode(bool on)
        {
            if (m_configMode == on)
                return;

            if (m_sharedValues.Device == null)
                return;

            m_configMode = on;
            m_sharedValues.Device.WriteBiComValue("bicom:0008028003us", m_configMode ? 1 : 0, m_parent.GetValueOptions("bicom:0008028003us"));
        }

        /// <summary>
        /// Returns the selected tab's input number from its Tag, or -1 when there are no tabs or no
        /// selection.
        /// </summary>
        int GetSelectedPageID()
        {
            if (m_tabControl.TabCount == 0)
                return -1;

            if (m_tabControl.SelectedTab == null)
                return -1;

            return (int)m_tabControl.SelectedTab.Tag;
        }
        #endregion

        /// <summary>
        /// Activates the page of the newly selected tab and deactivates the rest; skipped while
        /// frozen or while m_init is set.
        /// </summary>
        void OnSelectedTabPageChanged(object sender, EventArgs e)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            if (m_init)
                return;

            int pageID = GetSelectedPageID();

            foreach (KeyValuePair<int, VirtualMasksPage> kvp in m_pages)
            {
                kvp.Value.Activate(kvp.Value.ID == pageID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the tab control and wires SelectedIndexChanged; the constructor relies on it
        /// being a FlatTabControl when it casts it afterwards.
        /// </summary>
        void InitializeComponent()
        {
            m_tabControl = new FlatTabControl.FlatTabControl();
            SuspendLayout();
            m_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            m_tabControl.Location = new System.Drawing.Point(3, 3);
            m_tabControl.Name = "m_tabControl";
            m_tabControl.SelectedIndex = 0;
            m_tabControl.Size = new System.Drawing.Size(554, 640);
            m_tabControl.TabIndex = 1;
            m_tabControl.SelectedIndexChanged += OnSelectedTabPageChanged;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(m_tabControl);
            Name = "VirtualMasksControl";
            Size = new System.Drawing.Size(560, 646);
            ResumeLayout(false);
        }
    }
}
