/*
 * Shows a live camera snapshot with two rectangles drawn over it: an editable red one and a
 * read-only green one labelled VCA. Both rectangles are read from each target device as 8-byte
 * values. LoadValues collects the devices, issues one read per device per region and counts the
 * requests; SetValue and RWError count the replies. Once every request is sent and the counts
 * match, CheckReceive pushes the rectangles into the grid editor and starts a one-second snapshot
 * poll. Dragging the red rectangle arms a save timer that, after a short delay, writes its
 * coordinates to every device and then re-reads only the red region. RegionEditor is the
 * dynamic-layout wrapper that forwards load, value, write-acknowledge and error callbacks to this
 * control.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class RegionEditorControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label m_labelHeadInfo;

        /// <summary>
        /// The values double as indices into m_regionPos and as the area index that the grid editor
        /// reports, so Region1 is 0 and VcaRegion is 1.
        /// </summary>
        public enum RegionEn
        {
            Region1 = 0,
            VcaRegion
        }

        /// <summary>
        /// access function to the translate method
        /// </summary>
        /// <param name="text">text to translate</param>
        /// <returns>translated text, depending on the current language</returns>
        private string tr(string text)
        {
            return Translator.Translate("RegionEditor", text);
        }


        /// <summary>
        /// Owning wrapper; every public entry point returns early when it is null or frozen, and it
        /// supplies the value options, error messages and received event.
        /// </summary>
        private RegionEditor m_parent;
        /// <summary>
        /// Set while areas are pushed in by code, so that m_gridBoxEditor_areaChanged does not
        /// treat them as user edits and schedule a save.
        /// </summary>
        private bool m_init = false;
        /// <summary>
        /// Read bookkeeping: m_valuesToReceive counts the reads issued and m_receivedCount counts
        /// the replies. CheckReceive sets the target to -1 when done, so late callbacks cannot
        /// match it again.
        /// </summary>
        private int m_valuesToReceive = 0;
        private int m_receivedCount = 0;
        /// <summary>
        /// Write bookkeeping, counted the same way as reads and settled in CheckSaveStatus.
        /// </summary>
        private int m_valuesToSave = 0;
        private int m_savedCount = 0;
        /// <summary>
        /// Shared by reads and writes; failed replies count toward completion only in the "finished
        /// with errors" branches.
        /// </summary>
        private int m_rwErrorCount = 0;
        /// <summary>
        /// Stays false while requests are being issued, so a reply that arrives before the loop
        /// ends cannot complete the count early.
        /// </summary>
        private bool m_sendRequestDone = false;
        /// <summary>
        /// Captured only on a full load; partial reloads and saves reuse this list.
        /// </summary>
        private List<IDevice> m_devices = new List<IDevice>();

        private System.Windows.Forms.Timer m_snapshotTimer;
        private System.Windows.Forms.Timer m_saveTimer;
        /// <summary>
        /// Countdown measured in save-timer ticks; -1 means no save is pending.
        /// </summary>
        private int m_waitSave = -1;

        private WebImageLoader m_imageLoader;
        private GridBoxEditor m_gridBoxEditor;

        /// <summary>
        /// This array is handed to the grid editor in InitGUI, so SetRegion updates become visible
        /// on the next refresh.
        /// </summary>
        private Area[] m_regionPos = new Area[2];

        public RegionEditorControl(RegionEditor parent)
        {
            InitializeComponent();

            this.m_parent = parent;

            m_labelHeadInfo.Text = tr("Define an area to adjust color mapping\n(The green rectangle shows the boundary of the active VCA area)");

            // Snapshots are delivered through OnImageReceived.
            m_imageLoader = new WebImageLoader(this);
            m_imageLoader.imageReceived = new Action<object, Image>(OnImageReceived);
            m_snapshotTimer = new Timer();
            // The snapshot timer is set up here and started once the first load has finished.
            m_snapshotTimer.Interval = 1000;
            m_snapshotTimer.Tick += new EventHandler(this.SnapshotTimerEventProcessor);

            m_saveTimer = new Timer();
            m_saveTimer.Interval = 1000;
            m_saveTimer.Tick += new EventHandler(this.SaveTimerEventProcessor);

            // Init picture editor
            m_gridBoxEditor = new GridBoxEditor();
            m_gridBoxEditor.Left = 5;
            m_gridBoxEditor.Top = 40;
            m_gridBoxEditor.Width = 320;
            m_gridBoxEditor.Height = 240;
            m_gridBoxEditor.areaChanged += new GridBoxEditor.AreaChanged(m_gridBoxEditor_areaChanged);

            Controls.Add(m_gridBoxEditor);

            // Region1 is drawn red and editable; the VCA region is green, labelled and not
            // editable, so only Region1 changes can trigger saves.
            for (int i = 0; i < 2; ++i)
            {
                m_regionPos[i] = new Area();

                if (i == (int)RegionEn.Region1)
                {
                    m_regionPos[i].Color = Color.Red;
                }
                else if (i == (int)RegionEn.VcaRegion)
                {
                    m_regionPos[i].Color = Color.Green;
                    m_regionPos[i].FrameColor = Color.Green;
                    m_regionPos[i].Text = tr("VCA");
                    m_regionPos[i].Editable = false;
                }
            }
        }

        /// <summary>
        /// Runs only after every read has succeeded. SetSettings receives the editor's pixel size
        /// plus 10000 and 10000, and the shared m_regionPos array becomes its area list while
        /// m_init suppresses areaChanged. It then re-enables the control disabled in LoadValues and
        /// starts the snapshot poll only if it is not already running.
        /// </summary>
        private void InitGUI()
        {
            m_init = true;
            m_gridBoxEditor.Logic.SetSettings(0, 0, m_gridBoxEditor.Width, m_gridBoxEditor.Height, 10000, 10000);
            m_gridBoxEditor.Logic.Area = m_regionPos;
            m_gridBoxEditor.Refresh();
            m_init = false;

            Enabled = true;

            if (!m_snapshotTimer.Enabled)
                m_snapshotTimer.Start();
        }            

        /// <summary>
        /// Full load: -1 reloads the device list and both regions.
        /// </summary>
        public void LoadValues()
        {
            LoadValues(-1);
        }

        /// <summary>
        /// Load and update the setting if there has been recournizes any changes of the status at all
        /// activated devices.
        /// </summary>
        private void LoadValues(int region)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;
            
            // Disable controls when the synchronisation is in progress
            this.Enabled = false;

            m_receivedCount = 0;
            m_valuesToReceive = 0;

            m_rwErrorCount = 0;

            if (region < 0)
            {
                m_devices.Clear();

                var devices = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
                // Returning here leaves the control disabled with a count of zero and sends no
                // event to the parent.
                if (devices == null)
                    return;

                foreach (IDevice dev in devices)
                    m_devices.Add(dev);
            }

            m_sendRequestDone = false;

            foreach (IDevice dev in m_devices)
            {
                if (region < 0 || region == (int)RegionEn.Region1)
                {
                    ++m_valuesToReceive;

                    dev.ReadBiComValue("bicom:0004042501a", m_parent.GetValueOptions("bicom:0004042501a"));
                }

                if (region < 0 || region == (int)RegionEn.VcaRegion)
                {
                    ++m_valuesToReceive;

                    dev.ReadBiComValue("bicom:0004042601a", m_parent.GetValueOptions("bicom:0004042601a"));
                }
            }

            m_sendRequestDone = true;

            // Covers replies that arrived during the loop and the no-device case, where 0 == 0
            // completes at once.
            CheckReceive();
        }

        /// <summary>
        /// Writes the grid editor's current Region1 rectangle to every captured device as four
        /// 16-bit values X1, X2, Y1 and Y2 at offsets 0, 2, 4 and 6.
        /// </summary>
        private void SaveValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            m_valuesToSave = 0;

            m_rwErrorCount = 0;

            m_sendRequestDone = false;

            foreach (IDevice dev in m_devices)
            {
                ++m_valuesToSave;

                byte[] arry = new byte[8];

                ConvertArray.FromUInt16(ref arry, 0, (UInt16)m_gridBoxEditor.Logic.Area[(int)RegionEn.Region1].X1);
                ConvertArray.FromUInt16(ref arry, 2, (UInt16)m_gridBoxEditor.Logic.Area[(int)RegionEn.Region1].X2);
                ConvertArray.FromUInt16(ref arry, 4, (UInt16)m_gridBoxEditor.Logic.Area[(int)RegionEn.Region1].Y1);
                ConvertArray.FromUInt16(ref arry, 6, (UInt16)m_gridBoxEditor.Logic.Area[(int)RegionEn.Region1].Y2);

                
                // The ID is passed through BiComValue.SetOperation with 2 for the write, and the
                // same converted ID is used to look up the value options.
                dev.WriteBiComValue(BiComValue.SetOperation("bicom:0004042501a", 2), arry, m_parent.GetValueOptions(BiComValue.SetOperation("bicom:0004042501a", 2)));
            }

            m_sendRequestDone = true;

            CheckSaveStatus();
        }

        /// <summary>
        /// Receives read replies relayed by RegionEditor.AddValue; IDs it does not know are not
        /// counted but still trigger a completion check.
        /// </summary>
        public void SetValue(string id, object val, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            switch (id)
            {
                case "bicom:0004042501a":
                    ++m_receivedCount;
                    SetRegion(val, (int)RegionEn.Region1);
                    break;

                case "bicom:0004042601a":
                    ++m_receivedCount;
                    SetRegion(val, (int)RegionEn.VcaRegion);
                    break;
            }

            CheckReceive();
        }

        /// <summary>
        /// Expects exactly 8 bytes in the layout SaveValues writes; a null or differently sized
        /// array is ignored, although the reply was already counted by the caller.
        /// </summary>
        private void SetRegion(object val, int regionID)
        {
            byte[] arry = (byte[])val;

            if (arry == null || arry.Length != 8)
                return;

            m_regionPos[regionID].X1 = ConvertArray.ToInt16(arry, 0);
            m_regionPos[regionID].X2 = ConvertArray.ToInt16(arry, 2);
            m_regionPos[regionID].Y1 = ConvertArray.ToInt16(arry, 4);
            m_regionPos[regionID].Y2 = ConvertArray.ToInt16(arry, 6);
        }

        /// <summary>
        /// Increases the number of the set values.
        /// </summary>
        /// <param name="id">id of the value, which was set</param>
        public void ValueWritten(string id)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;
                        
            ++m_savedCount;

            CheckSaveStatus();
        }

        /// <summary>
        /// Handling of set or get reading errors.
        /// </summary>
        public void RWError(string id, ValueOptions vo)
        {
            ++m_rwErrorCount;
            m_parent.AddErrorMessage(vo.ErrorMessage);

            CheckReceive();
            if (m_valuesToSave > 0)
                CheckSaveStatus();
        }

        /// <summary>
        /// Clears all counters and zeroes both rectangles in m_regionPos.
        /// </summary>
        public void Reset()
        {
            m_init = true;

            m_valuesToReceive = 0;
            m_receivedCount = 0;

            m_valuesToSave = 0;
            m_savedCount = 0;

            m_rwErrorCount = 0;

            for (int i = 0; i < m_regionPos.Length; ++i)
            {
                m_regionPos[i].X1 = 0;
                m_regionPos[i].X2 = 0;
                m_regionPos[i].Y1 = 0;
                m_regionPos[i].Y2 = 0;
            }

            m_init = false;
        }

        /// <summary>
        /// check, if all values where received.
        /// </summary>
        private void CheckReceive()
        {
            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone)
            {
                // Finished
                m_receivedCount = 0;
                // -1 can never equal a non-negative count, so later callbacks no longer complete
                // the read.
                m_valuesToReceive = -1;
                InitGUI();
                m_parent.SendEventValueReceived();
            }
            else if ((m_receivedCount + m_rwErrorCount) == m_valuesToReceive && m_sendRequestDone)
            {
                // Finished with errors
                m_receivedCount = 0;
                m_valuesToReceive = -1;
                m_parent.ReadWriteError = true;
            }
        }

        /// <summary>
        /// check, if all values where set.
        /// </summary>
        public void CheckSaveStatus()
        {
            // After a fully acknowledged save, only Region1 is re-read so the editor shows what
            // the devices stored; after errors nothing is re-read.
            if (m_savedCount == m_valuesToSave && m_sendRequestDone)
            {
                // Finished
                m_savedCount = 0;
                m_valuesToSave = -1;

                LoadValues(0);
            }
            else if ((m_savedCount + m_rwErrorCount) == m_valuesToSave && m_sendRequestDone)
            {
                // Finished with errors
                m_savedCount = 0;
                m_valuesToSave = -1;
            }
        }

        /// <summary>
        /// Receives image
        /// </summary>
        private void OnImageReceived(object sender, Image image)
        {
            // If not active then return
            if (!IsHandleCreated)
                return;

            // If not active or finished then return
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            if (image != null)
            {
                m_gridBoxEditor.Image?.Dispose();
                m_gridBoxEditor.Image = image;
                m_gridBoxEditor.Refresh();
            }
        }

        /// <summary>
        /// Method that gets called on every timer event.
        /// </summary>
        /// <param name="myObject">parameter from caller</param>
        /// <param name="myEventArgs">event arguments</param>
        private void SnapshotTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // If not active or finished then return
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            IDevice dev = m_devices.FirstOrDefault();
            if (dev != null)
                m_imageLoader.LoadPicture(dev.GetSnapshotURL(1, "M", true), dev);
        }

        /// <summary>
        /// Debounce: each tick decrements m_waitSave, and the save waits until it drops to 0 or
        /// below. With m_waitSave = 2 and a 1000 ms interval, the first tick leaves 1 and returns,
        /// and the second leaves 0 and saves, about two seconds after the last edit.
        /// </summary>
        private void SaveTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            --m_waitSave;
            if (m_waitSave > 0)
                return;

            m_saveTimer.Stop();

            // If not active or finished then return
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            SaveValues();
        }

        /// <summary>
        /// Only user edits of Region1 arm the save; each further edit resets the countdown to 2, so
        /// continuous dragging postpones the write.
        /// </summary>
        private void m_gridBoxEditor_areaChanged(int index)
        {
            if (m_init)
                return;

            if (index == (int)RegionEn.Region1)
            {
                m_waitSave = 2;

                if (!m_saveTimer.Enabled)
                    m_saveTimer.Start();
            }
        }

        /// <summary>
        /// The timers are created in code rather than through components, so they are disposed of
        /// explicitly here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                m_snapshotTimer.Dispose();
                m_saveTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_labelHeadInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_labelHeadInfo
            // 
            this.m_labelHeadInfo.AutoSize = true;
            this.m_labelHeadInfo.Location = new System.Drawing.Point(5, 2);
            this.m_labelHeadInfo.Name = "m_labelHeadInfo";
            this.m_labelHeadInfo.Size = new System.Drawing.Size(0, 13);
            this.m_labelHeadInfo.TabIndex = 0;
            // 
            // RegionEditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_labelHeadInfo);
            this.Name = "RegionEditorControl";
            this.Size = new System.Drawing.Size(400, 300);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

    /// <summary>
    /// Dynamic-layout wrapper registered under "regioneditor"; it creates the control and forwards
    /// framework callbacks to it.
    /// </summary>
    public class RegionEditor : DynControl<RegionEditorControl>
    {
        private static ClassInfo m_classInfo = null;


        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new RegionEditor();
        }

        /// <summary>
        /// Builds one shared ClassInfo on first use and stores it in the static field, mapping the
        /// name to CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("regioneditor");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Clears wrapper and control state before the full load.
        /// </summary>
        public override void LoadValues()
        {
            Reset();

            DControl.LoadValues();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // Do not set ReadWriteError to true!
            // this error only effects this control and no others

            DControl.RWError(id, vo);
        }

        public override void Reset()
        {
            base.Reset();

            DControl.Reset();
        }

        public RegionEditor() : base()
        {
            m_control = new RegionEditorControl(this);
        }
    }
}
