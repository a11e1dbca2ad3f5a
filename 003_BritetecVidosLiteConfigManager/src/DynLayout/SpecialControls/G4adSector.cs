/*
 * Reads and writes the title and blanking setting of one numbered sector across all target
 * devices. G4adSector is the dynamic layout entry point: it builds G4adSectorControl, forwards
 * value, write and error callbacks to it, and resets it before each load. The control issues one
 * read per value per device for the chosen sector, counts the replies against the expected total,
 * and enables itself once all have arrived. Writes are counted the same way: a title edit is saved
 * one second after the last change, while a mask change is saved at once and then reloaded.
 * CreateControls must run before LoadValues, Freeze or any callback, since it creates the
 * dropdown, the fields and the timer those methods use.
 */
#pragma warning disable 108
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.BiComTools;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
    using Britetec.VidosLite.ConfigManager.Utility;
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;

    /// <summary>
    /// Specialized controls for G4AD sector dialog
    /// </summary>
    public class G4adSectorControl : FlowLayoutPanel
    {
        /// <summary>
        /// The owning group; this control uses its request count, value options, load call and
        /// error flag.
        /// </summary>
        private G4adSector m_parent;
        /// <summary>
        /// While true, the sector, title and mask change handlers ignore events raised by code that
        /// is filling the controls.
        /// </summary>
        private bool m_init = true;
        /// <summary>
        /// Replies received and replies expected for the current load; CheckReceive compares the
        /// two.
        /// </summary>
        private int m_receivedCount;
        private int m_valuesToReceive;
        /// <summary>
        /// The non-null target devices collected by LoadValues; SaveTitle and SaveMask write to
        /// these.
        /// </summary>
        private ArrayList m_devices = new ArrayList();

        /// <summary>
        /// Write confirmations and writes issued for the current save; CheckSaveStatus compares the
        /// two.
        /// </summary>
        private int m_savedCount;
        private int m_valuesToSave;
        /// <summary>
        /// Read or write failures; they are added to the success count, so a load or save with
        /// failures can still be seen as finished.
        /// </summary>
        private int m_rwErrorCount;
        /// <summary>
        /// Set false before the reads are issued and true again after, so CheckReceive only
        /// completes once every request is out.
        /// </summary>
        private bool m_sendRequestDone = true;
        /// <summary>
        /// Like the request flag, this stays false while writes are issued, so CheckSaveStatus
        /// waits until every write is out.
        /// </summary>
        private bool m_sendDone;
        private bool m_doNotSendValueReceived;
        /// <summary>
        /// Set by SaveTitle so that a completed title save does not trigger a reload; cleared when
        /// that save completes or on Reset.
        /// </summary>
        private bool m_doNotReloadSettings;
        /// <summary>
        /// The sector index is kept across reloads, so LoadValues can select it again.
        /// </summary>
        private int m_lastSectorNumber;
        /// <summary>
        /// One-second timer that delays saving the title until typing pauses.
        /// </summary>
        private Timer m_saveTimer;

        private DynTextBox m_textBoxTitle;
        private DynComboBox m_comboBoxMask;
        private Design.IxdalinStyle2018.DropDownList m_comboBoxSectorNumber;

        private static string tr(string text) { return Translator.Translate("G4adSector", text); }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Modifizierer \"readonly\" hinzufügen", Justification = "<Ausstehend>")]
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">parent</param>
        public G4adSectorControl(G4adSector parent)
        {
            InitializeComponent();
            this.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            m_init = true;
            m_parent = parent;
            m_init = false;
        }

        /// <summary>
        /// Create controls for dynamic layout engine.
        /// </summary>
        public void CreateControls()
        {
            // Suppresses the change handlers while the child controls are built and wired.
            m_init = true;

            // The sector dropdown and the mask box use the width this panel allows; the title box
            // computes its own width.
            int width = IxdalinStyle.GetControlWidth(this);
            m_comboBoxSectorNumber = new Design.IxdalinStyle2018.DropDownList();
            m_textBoxTitle = DynControlFactory.CreateDynControl<DynTextBox>("Title", m_parent);
            m_comboBoxMask = DynControlFactory.CreateDynControl<DynComboBox>("Mask", m_parent);

            m_comboBoxSectorNumber.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxSectorNumber.Name = "m_comboBoxSectorNumber";
            m_comboBoxSectorNumber.Width = width;
            m_comboBoxSectorNumber.TabIndex = 0;
            m_comboBoxSectorNumber.SelectedIndexChanged += new System.EventHandler(m_comboBoxSectorNumber_SelectedIndexChanged);
            m_comboBoxSectorNumber.Label = tr("Sector #");

            m_textBoxTitle.DControl.Width = IxdalinStyle.GetControlWidth(m_textBoxTitle.DControl);
            m_textBoxTitle.DControl.TabIndex = 1;
            // The title is limited to 16 characters.
            m_textBoxTitle.DControl.MaxLength = 16;
            m_textBoxTitle.valueChanged += OnTitleChanged;
            m_textBoxTitle.Info.Label = tr("Title");

            m_comboBoxMask.DControl.Width = width;
            m_comboBoxMask.DControl.TabIndex = 2;
            m_comboBoxMask.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            // The blanking choices map stored values 0 and 1 to the Off and On labels.
            m_comboBoxMask.SetValueMap(tr("0=Off|1=On"));
            m_comboBoxMask.valueChanged += OnMaskChanged;
            m_comboBoxMask.Info.Label = tr("Blanking");

            Controls.Add(m_comboBoxSectorNumber);
            Controls.Add(m_textBoxTitle.Control);
            Controls.Add(m_comboBoxMask.Control);

            int height = 0;
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            // Each child gets a 1 REM bottom margin, and the panel height sums each child's height
            // plus that margin. For example, three 30 px controls with a 16 px REM_1 give 138.
            foreach (Control c in Controls)
            {
                c.Margin = new Padding(0, 0, 0, WinUtil.REM_1);
                c.Padding = new Padding(0);
                height = height + c.Height + WinUtil.REM_1;
            }
            Size = new System.Drawing.Size(width, height);

            // The timer is created here, so Freeze and OnTitleChanged depend on CreateControls
            // having run.
            m_saveTimer = new Timer();
            m_saveTimer.Interval = 1000; // 1000ms = 1 sec.
            m_saveTimer.Tick += new EventHandler(SaveTimerEventProcessor);

            m_init = false;
        }

#pragma warning disable RCS1201 // Use method chaining
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
#pragma warning restore RCS1201 // Use method chaining

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "G4adSectorControl";
            this.FlowDirection = FlowDirection.TopDown;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            Size = new System.Drawing.Size(304, 96);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// A value has been written to the device/camera. Counts the saved
        /// values of the current sector and checks the save status.
        /// </summary>
        /// <param name="id">id</param>
        public void ValueWritten(string id)
        {
            // Write confirmations are ignored while the group is frozen or has no parent.
            if (m_parent == null || m_parent.State == ControlState.Freeze) return;

            int sectorIndex = m_comboBoxSectorNumber.SelectedIndex;
            // Only confirmations for the title or mask of the currently selected sector count
            // toward the save.
            if (id.CompareTo(BiComValue.SetIdInstance("bicom:0006300201s", sectorIndex)) == 0 ||
                id.CompareTo(BiComValue.SetIdInstance("bicom:0006300101us", sectorIndex)) == 0)
            {
                m_savedCount++;
                CheckSaveStatus();
            }
        }

        private void InitGUI()
        {
            // Re-enables the panel that LoadValues disabled and ends the init phase, so user edits
            // trigger saves again.
            this.Enabled = true;
            m_init = false;
        }

        /// <summary>
        /// Stop timer to enable disabled look. 
        /// Note: m_parent.Freeze is called in any case (also if control not visible)
        /// </summary>
        /// <param name="on">freeze on/off</param>
        public void Freeze(bool on)
        {
            // Stopping the timer drops a pending title save; unfreezing does nothing here.
            if (on) m_saveTimer.Stop();
        }

        /// <summary>
        /// read all values from camera
        /// </summary>
        public void LoadValues()
        {
#pragma warning disable IDE0058 // Ausdrucksergebniswert wird möglicherweise ignoriert.
            System.Collections.Generic.IEnumerable<IDevice> targets = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
#pragma warning restore IDE0058 // Ausdrucksergebniswert wird möglicherweise ignoriert.
            // Without targets the panel is left as it was, neither disabled nor reloaded.
            if (targets == null) return;

            // The panel stays disabled and in init state until CheckReceive sees every reply.
            m_init = true;
            Enabled = false;

            // The sector list is filled once, from the type of the first target: 8 sectors for the
            // two listed device types and 16 otherwise, labelled from "1".
            if (m_comboBoxSectorNumber.Items.Count == 0)
            {
                int noOfSectors = 0;
                switch (targets.First().Type)
                {
                    case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC16_IP_Advanced:
                    case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC9_IP_Advanced: noOfSectors = 8; break;
                    default: noOfSectors = 16; break;
                }
                for (int i = 1; i <= noOfSectors; i++) m_comboBoxSectorNumber.Items.Add(i.ToString());
            }
            // Selects the last sector again if it still exists; for example, index 12 with only 8
            // entries falls back to 0. The change event this raises is silenced by m_init.
            if (m_lastSectorNumber <= m_comboBoxSectorNumber.Items.Count - 1) m_comboBoxSectorNumber.SelectedIndex = m_lastSectorNumber;
            else m_comboBoxSectorNumber.SelectedIndex = 0;

            // The mask is shown and read only when G4ADIsBasic returns false for the target list.
            bool isBasic = true;
            if (!DynLayoutTools.G4ADIsBasic(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList()))
                isBasic = false;
            m_comboBoxMask.DControl.Visible = !isBasic;

            m_devices.Clear();
            foreach (IDevice device in targets)
            {
                if (device != null)
                {
                    m_devices.Add(device);
                }
            }

            int index = m_comboBoxSectorNumber.SelectedIndex;
            if (index < 0) index = 0;

            // Counters are reset before the reads. For example, three devices that are not basic
            // give six expected replies.
            m_sendRequestDone = false;
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwErrorCount = 0;
            m_textBoxTitle.Reset();
            m_comboBoxMask.Reset();
            m_textBoxTitle.RequestCount = m_parent.RequestCount;
            m_comboBoxMask.RequestCount = m_parent.RequestCount;

            string id = "";
            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToReceive++;
                    id = BiComValue.SetIdInstance("bicom:0006300201s", index);
                    device.ReadBiComValue(id, m_parent.GetValueOptions(id));

                    if (!isBasic)
                    {
                        m_valuesToReceive++;
                        id = BiComValue.SetIdInstance("bicom:0006300101us", index);
                        device.ReadBiComValue(id, m_parent.GetValueOptions(id));
                    }
                }
            }
            // The closing check handles replies that arrived while the loop ran, and the case of
            // no devices, where 0 of 0 completes at once.
            m_sendRequestDone = true;
            CheckReceive();
        }

        /// <summary>
        /// Saves the text for title/name to the device/camera
        /// </summary>
        private void SaveTitle()
        {
            int index = m_comboBoxSectorNumber.SelectedIndex;
            // Nothing is saved while the title box shows differing values from several devices.
            if (m_textBoxTitle.MultipleValue) return;

            string text = m_textBoxTitle.ValueString;

            string id = BiComValue.SetIdInstance("bicom:0006300201s", index);
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_rwErrorCount = 0;
            m_sendDone = false;
            m_doNotReloadSettings = true;
            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToSave++;
                    device.WriteBiComValue(id, text, m_parent.GetValueOptions(id));
                }
            }
            // The closing check handles confirmations that arrived while the write loop was still
            // running.
            m_sendDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Saves the blanking mask setting to the device/camera
        /// </summary>
        private void SaveMask()
        {
            int index = m_comboBoxSectorNumber.SelectedIndex;
            // Nothing is saved while values differ across devices, and a value that cannot convert
            // to an unsigned 16-bit number writes nothing.
            if (m_comboBoxMask.MultipleValue) return;

            ushort maskValue = 0;
            try
            {
                maskValue = Convert.ToUInt16(m_comboBoxMask.ValueString);
            }
            catch { return; }

            string id = BiComValue.SetIdInstance("bicom:0006300101us", index);
            // The reload flag is not set here, so unless a title save left it set, a completed
            // mask save reloads the sector.
            m_valuesToSave = 0;
            m_savedCount = 0;
            m_sendDone = false;
            foreach (IDevice device in m_devices)
            {
                if (device != null)
                {
                    m_valuesToSave++;
                    device.WriteBiComValue(id, maskValue, m_parent.GetValueOptions(id));
                }
            }
            m_sendDone = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Reset to startup values
        /// </summary>
        public void Reset()
        {
            // Clears all counters and flags; G4adSector calls this through its Reset before each
            // load.
            m_init = true;
            m_valuesToReceive = 0;
            m_savedCount = 0;
            m_valuesToSave = 0;
            m_rwErrorCount = 0;
            m_receivedCount = 0;
            m_doNotSendValueReceived = false;
            m_doNotReloadSettings = false;
            m_init = false;
        }

        /// <summary>
        /// call back for receiving values
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="val">val</param>
        /// <param name="vo">vo</param>
        public void SetValue(string id, object val, ValueOptions vo)
        {
            // Only replies for the selected sector are handled; ids for other sectors are neither
            // shown nor counted.
            int index = m_comboBoxSectorNumber.SelectedIndex;
            if (id.CompareTo(BiComValue.SetIdInstance("bicom:0006300201s", index)) == 0)
            {
                m_textBoxTitle.AddValue(id, val, vo);
                m_receivedCount++;
                CheckReceive();
            }
            else if (id.CompareTo(BiComValue.SetIdInstance("bicom:0006300101us", index)) == 0)
            {
                // A mask reply that cannot convert to a non-negative integer is not shown but is
                // still counted, so the load can finish.
                int maskValue = -1;
                try
                {
                    maskValue = Convert.ToInt32(val);
                }
                catch { }
                if (maskValue >= 0)
                {
                    m_comboBoxMask.AddValue(id, val, vo);
                }
                m_receivedCount++;
                CheckReceive();
            }
        }

        /// <summary>
        /// call back for rw errors
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="vo">vo</param>
        public void RWError(string id, ValueOptions vo)
        {
            int index = m_comboBoxSectorNumber.SelectedIndex;
            if (vo.sTag == BiComValue.SetIdInstance("bicom:0006300201s", index) && vo.sTag == BiComValue.SetIdInstance("bicom:0006300101us", index)) return;

            // Each failure counts toward finishing either a load or a save, chosen by whether the
            // failed operation was a read.
            m_rwErrorCount++;
            if (vo.IsReadOperation) CheckReceive(); else CheckSaveStatus();
        }

        private void SaveTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping the timer first makes it fire only once per pause in typing.
            m_saveTimer.Stop();
            SaveTitle();
        }

        private void m_comboBoxSectorNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores selection changes made while the list is being filled or selected by code.
            if (m_init) return;
            m_doNotSendValueReceived = true;
            // The index is remembered so the reload selects this sector again; the load goes
            // through the group, so the group's Reset runs first.
            m_lastSectorNumber = m_comboBoxSectorNumber.SelectedIndex;
            m_parent.LoadValues();
        }

        private void OnTitleChanged(IDynControl idc)
        {
            if (m_init) return;
            // Restarting on each edit saves the title one second after the last change. For
            // example, three keystrokes 300 ms apart give one save 1 s after the third.
            m_saveTimer.Stop();
            m_saveTimer.Start();
        }
        private void OnMaskChanged(IDynControl idc)
        {
            if (m_init) return;
            // Mask changes are saved immediately, without the timer.
            SaveMask();
        }
        private void CheckReceive()
        {
            // When every reply has arrived, the panel is enabled and, unless suppressed, the group
            // is told values were received. When replies plus errors reach the total instead, the
            // group is flagged with a read/write error and the panel stays disabled. For example,
            // with six expected, five values and one error set the flag.
            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone)
            {
                // Resetting the count stops a later callback from completing the same load again.
                m_receivedCount = 0;
                InitGUI();
                if (!m_doNotSendValueReceived) m_parent.SendEventValueReceived();
            }
            else if (m_receivedCount + m_rwErrorCount == m_valuesToReceive && m_sendRequestDone)
            {
                m_parent.ReadWriteError = true;
            }
        }

        /// <summary>
        /// check save process
        /// </summary>
        public void CheckSaveStatus()
        {
            // When every write is confirmed, a title save only clears its flag, and any other save
            // reloads the sector to show the device state. When confirmations plus errors reach
            // the total, the group is flagged with a read/write error instead.
            if (m_savedCount == m_valuesToSave && m_sendDone)
            {
                if (m_doNotReloadSettings)
                {
                    m_doNotReloadSettings = false;
                    return;
                }
                m_doNotReloadSettings = false;
                m_doNotSendValueReceived = true;
                m_parent.LoadValues();
            }
            else if (m_savedCount + m_rwErrorCount == m_valuesToSave && m_sendDone)
            {
                m_parent.ReadWriteError = true;
            }
        }

    }

    /// <summary>
    /// G4AD sector control group. Controls sector title and blanking settings.
    /// </summary>
    public class G4adSector : DynControl<G4adSectorControl>, IDynControlGroup
    {
        /// <summary>
        /// Get class info.
        /// </summary>
        public override ClassInfo ClassInfo => new ClassInfo("g4adsector", (Attributes a) => { return new G4adSector(); });

        /// <summary>
        /// A value from device/camera is received and can be sent/updated.
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="vo">vo</param>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }

        /// <summary>
        /// Disable controls
        /// </summary>
        /// <param name="on">on</param>
        public override void Freeze(bool on)
        {
            // Base freeze runs first, then the control stops its pending title save.
            base.Freeze(on);
            DControl.Freeze(on);
        }

        /// <summary>
        /// Reqest data from device or camera
        /// </summary>
        public override void LoadValues()
        {
            // Reset runs before loading, so this group's and the control's counters start from
            // zero.
            Reset();
            DControl.LoadValues();
        }

        /// <summary>
        /// Reset counters
        /// </summary>
        public override void Reset() { base.Reset(); DControl.Reset(); }

        /// <summary>
        /// Call back function for biCom value
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="val">val</param>
        /// <param name="vo">vo</param>
        public override void AddValue(string id, object val, ValueOptions vo = null) { DControl.SetValue(id, val, vo); }

        /// <summary>
        /// Call back function for rw errors
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="vo">vo</param>
        public override void RWError(string id, ValueOptions vo)
        {
            // Errors are dropped while frozen, when no value options come with them, or while the
            // cover is visible.
            if (State == ControlState.Freeze || vo == null || CoverVisible) return;
            DControl.RWError(id, vo);
        }

        protected List<IDynControl> m_childControls = new List<IDynControl>();

        /// <summary>
        /// Constructs the class G4adSector
        /// </summary>
        public G4adSector()
        {
            // The control is created with this group as its parent, but its fields and timer exist
            // only after FinishControlCreation.
            m_control = new G4adSectorControl(this);
        }

        /// <summary>
        /// Finish control creation.
        /// </summary>
        public override void FinishControlCreation()
        {
            // Builds the child controls and the timer; this must run before the first load.
            DControl.CreateControls();
        }

        /// <summary>
        /// Get list of controls in group.
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        /// <summary>
        /// Add a control.
        /// </summary>
        /// <param name="control">control to add</param>
        public void AddControl(IDynControl control)
        {
            // Adding a control already in the list is ignored, so each control appears once.
            if (!m_childControls.Contains(control)) m_childControls.Add(control);
        }

        /// <summary>
        /// Remove a control.
        /// </summary>
        /// <param name="control">control to remove</param>
        public void RemoveControl(IDynControl control)
        {
            // Removing a control that is not in the list does nothing.
            if (m_childControls.Contains(control)) m_childControls.Remove(control);
        }

    }
}
