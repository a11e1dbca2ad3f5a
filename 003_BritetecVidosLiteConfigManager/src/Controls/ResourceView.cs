/*
 * Tracks which devices, cameras and pools are selected for one configuration database, and loads
 * their initial values before announcing the new selection. Select records the requested targets
 * under a lock and drops repeats. If the config view reports changes, it saves them first, then
 * calls DoSelect. DoSelect moves the request into m_targets, asks DeviceManager to load initial
 * values, and ends in OnSelectionCompleted, which raises selectedTargetChanged and the static
 * targetsChanges. A single https device whose load fails while its status is unknown is watched
 * for a status change; such changes are batched by a two-second timer and loaded again.
 */
using DevComponents.DotNetBar;
using Garnerex.DormeTra.ConfigManager.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{

    public class ResourceView : IResourceView
    {
        /// <summary>
        /// When set, the next load asks for all values instead of metadata and until-now values;
        /// DoSelect also skips its repeat check while it is set, and clears it after starting a
        /// load.
        /// </summary>
        protected bool m_forceAllInitialValuesOnNextLoad;
        protected IConfigView m_configView;

        /// <summary>
        /// Hands the save to the config view's tab control; does nothing while no view is attached.
        /// </summary>
        public virtual void Save(bool nopAfterSave = false)
        {
            if (this.m_configView == null) return;

            m_configView.DynTabControl.SaveDeviceSettings(nopAfterSave);
        }
        /// <summary>
        /// Only marks the next selection load to fetch all values; nothing is reloaded until
        /// DoSelect runs again.
        /// </summary>
        public virtual void Reload()
        {
            m_forceAllInitialValuesOnNextLoad = true;
        }
        public virtual void SaveSettings() { }
        public virtual void Shutdown()
        {
            if (m_targets != null)
            {
                m_targets.Dispose();
            }

            // Removes the subscription made in the constructor so the device manager stops calling
            // into this view.
            DeviceManager.statusChanged -= DeviceStatusChanged;

            m_currentDatabaseID = "";

            m_protocolManagerCollection?.Shutdown();
            m_protocolManagerCollection = null;
        }
        /// <summary>
        /// Last selection passed to Select; DoSelect copies it into m_targets, so the two differ
        /// only while a selection is pending.
        /// </summary>
        private IIoTarget m_lastRequrestedTargets = new IoTarget();
        private string m_lastRequrestedDatabaseId = String.Empty;
        public event SelectedTargetChangedEvent selectedTargetChanged;
        /// <summary>
        /// Static, so a completed selection in any view reaches every subscriber of this event.
        /// </summary>
        public static event SelectedTargetChangedEvent targetsChanges;
        public event SendStatusMsgEvent sendStatusMsg;
        public virtual CM_Resource Resource { get { return CM_Resource.All; } }
        public static string tr(string text) { return Translator.Translate("ResourceView", text); }

        public virtual IConfigView IConfigView { get { return m_configView; } }

        protected IIoTarget m_targets = new IoTarget();
        protected string m_currentDatabaseID = String.Empty;
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        protected bool m_shutdown = false;
        protected bool m_activeView = false;

        public ResourceView()
        {
            m_protocolManagerCollection = new ProtocolManagerCollection(this);

            DeviceManager.statusChanged += DeviceStatusChanged;
        }
        protected virtual bool CheckChangedValues()
        {
            IConfigView view = this.IConfigView;
            if (view == null) return false;
            return view.CheckChangedValues();
        }
        protected void UpdateStatusBar(DBTreeListView treeListView)
        {
            int totalCount = 0;
            int shownCount = 0;
            lock (treeListView)
            {
                // Counts under a lock on the tree itself; the return value is the total, and
                // shownCount receives the visible count.
                totalCount = treeListView.GetNodesCount(null, 4u, ref shownCount);
            }
            // Status slots 1 to 3 hold the total, visible and selected counts; SendStatusMessage
            // drops them unless this view is active.
            SendStatusMessage(1, totalCount.ToString() + " " + tr("device(s) total"));
            SendStatusMessage(2, shownCount.ToString() + " " + tr("device(s) visible"));
            SendStatusMessage(3, (Targets != null && Targets.Devices != null ? Targets.Devices.Count().ToString() : "0") + " " + tr("device(s) selected"));
        }
        public void OnSelect(IIoTarget targets, string databaseID)
        {
            Select(targets, databaseID);
        }

        public void Select(IIoTarget targets, string databaseID, bool force = false)
        {
            lock (this)
            {
                // A request equal to the last one (same database and mode, element-wise equal
                // cameras, devices and pools) is ignored unless forced, so picking the same
                // selection again causes no reload.
                if (!force && databaseID == m_lastRequrestedDatabaseId && targets.SelectionMode == m_lastRequrestedTargets.SelectionMode &&
                    targets.Cameras.SequenceEqual(m_lastRequrestedTargets.Cameras) &&
                    targets.Devices.SequenceEqual(m_lastRequrestedTargets.Devices) &&
                    targets.Pools.SequenceEqual(m_lastRequrestedTargets.Pools))
                {
                    return;
                }
                // Stored under the lock so that DoSelect, which reads these fields under the same
                // lock, sees the database and targets as a pair.
                m_lastRequrestedTargets = targets;
                m_lastRequrestedDatabaseId = databaseID;
                if (force)
                {
                    m_forceAllInitialValuesOnNextLoad = true;
                }
            }

            CmLog.Log(LoggingCategory.DynLayout, "ResourceView.Select()");
            // Unsaved edits are saved first and DoSelect runs from the save callback, so the old
            // values are written before the view is cleared.
            if (CheckChangedValues() && m_configView != null)
            {
                m_configView.DynTabControl.SaveDeviceSettings(true, (x) => DoSelect());
                return;
            }
            DoSelect();
        }
        protected virtual void DoSelect()
        {
            // Skips when the requested object is the same instance already current, with the same
            // database and parents, and no full load is pending; an equal but new target object
            // still loads because this is a reference comparison.
            if (!m_forceAllInitialValuesOnNextLoad && m_lastRequrestedTargets == m_targets && m_currentDatabaseID == m_lastRequrestedDatabaseId && m_lastRequrestedTargets.Parents == m_targets.Parents)
            {
                return;
            }

            if (m_configView != null)
            {
                // Cleared before m_targets changes so the view does not keep showing the previous
                // devices while values load.
                m_configView.Clear();
            }
            lock (this)
            {
                m_targets = m_lastRequrestedTargets;
                m_currentDatabaseID = m_lastRequrestedDatabaseId;
            }
            // With no devices there is nothing to load and completion is signalled at once;
            // otherwise InitialValuesReceivedTask signals it after the load.
            if (Targets != null && Targets.Devices != null && Targets.Devices.Count() > 0)
            {
                selectionStarted?.Invoke(Targets);
                DeviceManager.LoadInitialValues(Targets.Devices.ToList(), m_forceAllInitialValuesOnNextLoad ? LoadInitialValuesMode.LoadAllValues : LoadInitialValuesMode.LoadMetadataAndUntilNowValues, InitialValuesReceivedTask);
                m_forceAllInitialValuesOnNextLoad = false;
                return;
            }
            OnSelectionCompleted();
        }
        protected virtual void InitialValuesReceivedTask(bool succeeded)
        {
            // The retry watch applies only to a failed load of exactly one https device whose
            // status is still unknown.
            if (!succeeded && Targets.Devices.Count() == 1 && Targets.Devices.FirstOrDefault().URL.Protocol == "https" && Targets.Devices.FirstOrDefault().Status == DeviceStatus.Unknown)
            {
                var forms = System.Windows.Forms.Application.OpenForms;
                if (forms.Count > 0)
                {
                    IntPtr wnd = GetForegroundWindow();
                    bool appIsActive = true;
                    // appIsActive stays true only when no open form's handle equals the foreground
                    // window, and only then are the status handlers attached.
                    for (int i = 0; i < forms.Count; i++)
                    {
                        if (forms[i].Handle == wnd)
                        {
                            appIsActive = false;
                            break;
                        }
                    }
                    if (appIsActive)
                    {
                        // Each handler detaches itself on its first call in OnDeviceStatusChange,
                        // so it fires at most once per attachment.
                        Targets.Devices.ForEach(d => d.statusChanged += OnDeviceStatusChange);
                    }
                }
            }
            OnSelectionCompleted();
        }
        /// <summary>
        /// Devices whose status became known after a failed load; guarded by a lock on the list
        /// itself and drained by the timer.
        /// </summary>
        private List<IDevice> m_devicesToLoad = new List<IDevice>();
        private System.Timers.Timer m_initialValuesTimer = null;
        private void OnDeviceStatusChange(IDevice device, DeviceStatus status)
        {
            device.statusChanged -= OnDeviceStatusChange;
            // The handler is already detached, so an Unknown status ends the watch for that device
            // without queuing it.
            if (status == DeviceStatus.Unknown)
            {
                return;
            }
            lock (m_devicesToLoad)
            {
                if (!m_devicesToLoad.Contains(device))
                {
                    m_devicesToLoad.Add(device);
                }
                // The timer is created once and reused. The 2000 ms interval lets devices that
                // change status close together be loaded in one call, and SynchronizingObject runs
                // Elapsed through the device manager's synchronizing object.
                if (m_initialValuesTimer == null)
                {
                    m_initialValuesTimer = new System.Timers.Timer();
                    m_initialValuesTimer.Interval = 2000;
                    m_initialValuesTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
                    m_initialValuesTimer.Elapsed += OnInitialValuesTimer_Elapsed;
                    m_initialValuesTimer.Start();
                }
                if (!m_initialValuesTimer.Enabled)
                {
                    m_initialValuesTimer.Enabled = true;
                }
            }
        }
        private void OnInitialValuesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (m_devicesToLoad)
            {
                if (m_devicesToLoad.Count > 0)
                {
                    // Copies the queue and disables the timer before loading, so devices queued
                    // during the load start a new batch; the same callback runs afterwards, so a
                    // further failed load can re-arm the watch under the same conditions.
                    IEnumerable<IDevice> devicesToLoad = new List<IDevice>(m_devicesToLoad);
                    m_devicesToLoad.Clear();
                    m_initialValuesTimer.Enabled = false;
                    DeviceManager.LoadInitialValues(devicesToLoad, m_forceAllInitialValuesOnNextLoad ? LoadInitialValuesMode.LoadAllValues : LoadInitialValuesMode.LoadMetadataAndUntilNowValues, InitialValuesReceivedTask);
                }
            }
        }
        protected virtual void OnSelectionCompleted()
        {
            SendTargetChanged();
        }
        public virtual void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            if (Targets == null || Targets.Devices == null)
            {
                return;
            }
            bool changed = false;
            // Raises only for devices in the current effective target set, which may be the
            // parents; the whole list is scanned even after a match.
            foreach (IDevice dev in Targets.Devices)
            {
                if (device == dev)
                {
                    changed = true;
                }
            }

            if (changed && deviceStatusChanged != null)
            {
                Action act = () =>
                    {
                        deviceStatusChanged(device, status);
                    };
                // Marshals to the device manager's synchronizing object when called from another
                // thread; BeginInvoke returns without waiting.
                if (DeviceManager.SynchronizingObject.InvokeRequired)
                {
                    DeviceManager.SynchronizingObject.BeginInvoke(act, null);
                    return;
                }
                act();
            }
        }
        public virtual IIoTarget Targets
        {
            get
            {
                string value = string.Empty;
                // On a page whose XML has a showForChildDevices attribute, the parent targets are
                // used; only the attribute's presence matters, its value is ignored.
                if (m_targets.Parents != null && m_configView != null && m_configView.SelectedPage != null && m_configView.SelectedPage.ConfigXmlPage != null && m_configView.SelectedPage.ConfigXmlPage.Attributes.TryGetValue("showForChildDevices", out value))
                {
                    return m_targets.Parents;
                }
                return m_targets;
            }
        }
        public event Device.StatusChangedEvent deviceStatusChanged;
        protected void SendStatusMessage(int index, string msg)
        {
            // Messages from an inactive view are dropped, so only the active view writes the
            // status bar.
            if (sendStatusMsg != null && m_activeView)
            {
                sendStatusMsg(index, msg);
            }
        }
        protected void SendTargetChanged()
        {
            if (selectedTargetChanged != null)
            {
                selectedTargetChanged(m_targets);
            }
            targetsChanges?.Invoke(m_targets);
        }
        public event FreezeEvent freeze;
        public virtual bool ActiveView
        {
            get
            {
                return m_activeView;
            }
            set
            {
                m_activeView = value;
                SendFreezeEvent();
            }
        }
        protected virtual void SendFreezeEvent()
        {
            if (freeze != null)
            {
                // Sends the inverse of the active flag: becoming active sends freeze(false).
                freeze(!m_activeView);
            }
        }

        public virtual SystemConfig.ISystemConfig CurrentISystemConfig
        {
            get
            {
                // Looks up the system config by the database id of the current selection, not the
                // pending one.
                return SystemConfigCollection.Get(m_currentDatabaseID);
            }
        }
        public virtual string CurrentDatabaseID { get { return m_currentDatabaseID; } }

        public virtual bool ShutdownDone { get { return m_shutdown; } }
        public ProtocolManagerCollection ProtocolManagerCollection { get { return m_protocolManagerCollection; } }
        public LogicDynTabPage SelectedPage
        {
            get
            {
                if (this.IConfigView == null || this.IConfigView.DynTabControl == null) return null;
                return this.IConfigView.DynTabControl.SelectedPage;
            }
        }
        public virtual bool TreeUnplugged { set { } }
        public bool Protected { get
            {
                // True when any device in the effective target set is online; null entries are
                // skipped.
                return Targets != null && Targets.Devices != null ? Targets.Devices.Any(d => d != null && d.Status == DeviceStatus.Online) : false;
            } }
        public event SelectedTargetChangedEvent selectionStarted;
        public bool ForceAllInitialValuesOnNextLoad { get { return m_forceAllInitialValuesOnNextLoad; } set { m_forceAllInitialValuesOnNextLoad = value; } }
        public virtual bool Collapsed { private get; set; }
        protected ProtocolManagerCollection m_protocolManagerCollection;
    }
}
