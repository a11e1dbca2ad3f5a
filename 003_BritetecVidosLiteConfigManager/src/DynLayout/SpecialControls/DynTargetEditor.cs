using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TargetConfigCtrl;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using static Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{

    /// <summary>
    /// Dynamic control that edits the luns of an iSCSI target.
    /// </summary>
    public class DynTargetEditor : DynTargetEditorBase<TargetEditorCtrl>
    {
        /// <summary>
        /// Shared by all instances and created on the first LoadValues; OnApplyChanges uses it
        /// without a null check.
        /// </summary>
        public static Ixdalin.StoreManagerUI.Storage.LunFormatting LunFormatting = null;

        #region IDynControl Members
        static string tr(string text)             => Britetec.Translator.Translate("DeviceConfigView", text);

        public DynTargetEditor():base()
        {
            // Both handlers are attached once per instance and are never removed in the shown
            // code.
            DControl.ApplyChanges += OnApplyChanges;
            DControl.ClickRemoveAdd += DControl_ClickRemoveAdd;
        }

        private void DControl_ClickRemoveAdd(object sender, EventArgs e)
        {
            Ixdalin.StoreManagerUI.LunAdder.AddTarget(Info.IDynParentControl.IResourceView, m_iscsiNode);
        }

        private void OnApplyChanges(object sender, EventArgs e)
        {
            string message = tr("Do you really want to apply all changes?"); 
            // The formatting warning is added only when at least one storage unit needs
            // formatting.
            if (LunFormatting.FormattingRequired())
            {
                message += "\n" + tr("Formatting a disk will erase all data. Do you want to continue anyway?"); 
            }
            DialogResult res = System.Windows.Forms.MessageBox.Show(DControl, message, tr("Warning"), MessageBoxButtons.YesNo);
            if (res == DialogResult.Yes)
            {
                // Changes are applied only after the user confirms with Yes.
                LunFormatting.OnApplyChanges(sender, e);
            }
        }
        #endregion
    }

    public class DynTargetEditorBase<T> : DynControl<TargetEditorCtrl>, IDynControlGroup  where T : class, ITargetEditorControl, new()
    {
        private static ClassInfo m_classInfo = null;
        static string tr(string text)             => Britetec.Translator.Translate("StorageResourceView", text);

        /// <summary>
        /// Registered event handling for resource view when gaining the control.
        /// </summary>
        private bool m_eventsRegistered = false;
        protected Ixdalin.StoreManagerUI.Storage.IscsiNode m_iscsiNode = null;
        private Ixdalin.StoreManagerUI.Storage.TargetNode m_targetNode = null;
        private System.Timers.Timer m_timer; /// timer form db change events
        private int m_timerIterations;
        private bool m_storageChanged;
        /// <summary>
        /// Number of extra timer runs after the first: with 500 ms per run the refresh repeats for
        /// about 1 to 1.5 seconds.
        /// </summary>
        private const int TimerIterations = 2; //from 1sec - 1.5 sec

        /// <summary>
        /// Holds a value for every lun belonging to the currently selected target.
        /// </summary>
        private Dictionary<string, LunItem> m_lunItems = new Dictionary<string, LunItem>();
        /// <summary>
        /// Server and target the items in m_lunItems belong to.
        /// </summary>
        private string m_lunItemsOwner = null;

        public T DControl => m_control as T;

        /// <summary>
        /// Performs the default initiallization of the storage view page.
        /// </summary>
        public DynTargetEditorBase()
            : base()
        {
            // The new() constraint on T allows the hosted control to be created here without
            // knowing its type.
            m_control = new T();
            DControl.SetParent(this);
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        protected FormsSystemDeviceResourceView SystemDeviceResourceView
        {
            get
            {
                // Any missing link in the chain yields null, which callers treat as nothing to
                // show.
                if (Info == null || Info.IDynParentControl ==null || Info.IDynParentControl.IResourceView == null)
                {
                    return null;
                }
                return Info.IDynParentControl.IResourceView as FormsSystemDeviceResourceView;
            }
        }
        /// <summary>
        /// Creates a dynamic target editor from the given attributes
        /// </summary>
        /// <param name="a">The attributes that describe this target editor</param>
        /// <returns>The dynamic control object as interface</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynTargetEditor();
        }


        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("luneditor");
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }
        #region IDynControl Members

        /// <summary>
        /// Loads all information to the gui
        /// </summary>
        public override void LoadValues()
        {
            if (SystemDeviceResourceView == null) { return; }

            // Discovery and database events are subscribed only once; Dispose removes them and
            // clears this flag.
            if(!m_eventsRegistered)
            {
                m_eventsRegistered = true;
                Ixdalin.StoreManagerUI.IscsiDiscovery.ReceivedData += new Ixdalin.StoreManagerUI.IscsiDiscovery.ReceivedDataEvent(OnIscsiDiscovery);
                Info.IDynParentControl.IResourceView.CurrentISystemConfig.scDBChanged += CurrentISystemConfig_scDBChanged;

            }
            if (DynTargetEditor.LunFormatting == null)
            {
                DynTargetEditor.LunFormatting = new Ixdalin.StoreManagerUI.Storage.LunFormatting(SystemDeviceResourceView,this);
            }
            if (SystemDeviceResourceView.Tree.SelectedNodes.Count == 0)
            {
                return;
            }

            // Only a selected target node whose parent is an iSCSI node can be edited; other
            // selections stop here.
            m_targetNode = SystemDeviceResourceView.Tree.SelectedNodes[0] as Ixdalin.StoreManagerUI.Storage.TargetNode;
            if(m_targetNode == null)
            {
                return;
            }
            m_iscsiNode = m_targetNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode;
            if (m_iscsiNode == null)
            {
                return;
            }
            UpdateLuns(m_targetNode);

            // Discovery runs after the list is filled so its result can update the existing items.
            StartIscsiDiscovery();
        }

        private void StartIscsiDiscovery()
        {
            if(m_targetNode != null)
            {
                // Refreshes the server node from the target's parent in case the tree node was
                // replaced.
                m_iscsiNode = m_targetNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode;
                // always discover data by iSCSI target.
                Ixdalin.StoreManagerUI.IscsiDiscovery iscsiDiscovery = new Ixdalin.StoreManagerUI.IscsiDiscovery(true, SystemDeviceResourceView.CurrentISystemConfig);
                iscsiDiscovery.DoDiscovery(m_iscsiNode);
            }
        }


        private void OnIscsiDiscovery(Ixdalin.StoreManagerUI.Storage.IscsiNode iNode, Ixdalin.StoreManagerUI.IscsiDiscovery.Status status)
        {
            ISystemConfig currCfg = Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            // Results belonging to another system configuration are ignored.
            if (iNode.DatabaseID != currCfg.ID)
            {
                return; //we have not discovered this too
            }

            if (m_iscsiNode == null)
            {
                return;
            }

            // Only results for the shown target's server are used; the rest of the work runs on
            // the UI thread.
            if (iNode.IP == m_iscsiNode.IP)
            {
                Info.Sync.BeginInvoke((EventHandler)((object sender2, EventArgs e2) =>
                {
                    // Skipped if the view is gone or the control is frozen by the time the invoked
                    // call runs.
                    if (SystemDeviceResourceView == null || State == ControlState.Freeze)
                    {
                        return;
                    }

                    if (m_targetNode != null)
                    {
                        //this routine could be used to update lun items just if sudden errors have happened or if the lun list has changed.
                        //for every event including e.g. the first list update the lunItem.Update() function is called within UpdateLunInfo.
                        UpdateLuns(m_targetNode);

                        if (status == Ixdalin.StoreManagerUI.IscsiDiscovery.Status.Success)
                        {
                            UpdateLunInfo(iNode, status);//keep current information like if the lun is raid member or child.
                        }
                    }
                }), null);
            }
        }

        private void CurrentISystemConfig_scDBChanged(string srvID, SCDBChangedEventArgs e)
        {
            // Each database change overwrites the flag, so only the latest change decides whether
            // discovery restarts.
            m_storageChanged = e.Xpath.StartsWith("/system/storage");
            if (m_timer == null)
            {
                m_timer = new System.Timers.Timer(500);  // 0.5 second delay replaces textbox validation if storage has changed
                m_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnDbChangeTimer);
                m_timer.AutoReset = false;
            }
            // Every new change restarts the countdown, so a burst of changes leads to one refresh
            // after it settles.
            m_timerIterations = TimerIterations;
            if (!m_timer.Enabled)
            {
                m_timer.Start();
            }
        }

        /// <summary>
        /// Gets end updates data from current iSCSI server e.g. capacity and checks if lun belongs to RAID.
        /// </summary>
        /// <param name="iNode">iSCSI server node with the discovered targets and their luns</param>
        /// <param name="status">Result of the iSCSI discovery</param>
        private void UpdateLunInfo(Ixdalin.StoreManagerUI.Storage.IscsiNode iNode, Ixdalin.StoreManagerUI.IscsiDiscovery.Status status)
        {
            if (status == Ixdalin.StoreManagerUI.IscsiDiscovery.Status.Success)
            {
                // update the target's luns.
                foreach (Ixdalin.StoreManagerUI.Storage.TargetNode tNode in iNode.TargetNodes)
                {
                    // Discovery reports every target of the server; only the shown target is used.
                    if (tNode.ID != m_targetNode.ID)
                    {
                        continue;
                    }
                    Ixdalin.StoreManagerUI.Storage.DiskNode[] disks = tNode.GetDisks().ToArray();
                    foreach (Ixdalin.StoreManagerUI.Storage.DiskNode lNode in disks)
                    {
                        LunItem lunItem;
                        // Storage units found by discovery but absent from the configuration are
                        // skipped.
                        if (m_lunItems.TryGetValue(lNode.ID, out lunItem))
                        {
                            lunItem.Update(lNode);
                        }
                    }
                }
            }
            else
            {
                string errMsg = tr("iSCSI discovery failed.");
                if (CmLog.Active.HasFlag(LoggingCategory.System))
                {
                    CmLog.Log(LoggingCategory.System, "StorageResourceView Error discovering data from iSCSI-Target " + iNode.IP + ".");
                }
                foreach (LunItem lunItem in m_lunItems.Values)
                {
                    // Only items still in UNKNOWN state are marked as errors; items with known
                    // state keep it.
                    if (lunItem.State == LunItem.LunState.UNKNOWN)
                    {
                        lunItem.SetError(LunItem.LunState.ERROR, errMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the tree work below is sent to the UI thread.
        /// </summary>
        private void OnDbChangeTimer(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Discovery restarts only when the last change was under "/system/storage".
            if (m_storageChanged)
            {
                m_storageChanged = false;
                StartIscsiDiscovery();
            }
            if (!m_eventsRegistered)
            {
                return;
            }
            Info.Sync.BeginInvoke((EventHandler)((object sender2, EventArgs e2) =>
            {
                if (SystemDeviceResourceView == null || SystemDeviceResourceView.Tree.SelectedNodes.Count == 0)
                {
                    return;
                }
                Ixdalin.StoreManagerUI.Storage.TargetNode tNode = SystemDeviceResourceView.Tree.SelectedNodes[0] as Ixdalin.StoreManagerUI.Storage.TargetNode;
                if (tNode == null)
                {
                    return;
                }

                Ixdalin.StoreManagerUI.Storage.IscsiNode iNode = tNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode;
                if (iNode != null)
                {
                    m_iscsiNode = iNode;
                    UpdateLuns(tNode);

                    Ixdalin.StoreManagerUI.IscsiDiscovery iscsiDiscovery = new Ixdalin.StoreManagerUI.IscsiDiscovery(true, SystemDeviceResourceView.CurrentISystemConfig);
                    iscsiDiscovery.DoDiscovery(m_iscsiNode);
                }
            }), null);
            // With TimerIterations 2 the handler runs three times in all before the timer stays
            // stopped.
            if (--m_timerIterations >= 0)
            {
                m_timer.Start();
            }
        }

        /// <summary>
        /// Unregisters the events and stops the timer.
        /// </summary>
        public override void Dispose()
        {
            // Must undo every subscription made in LoadValues, or events would reach this disposed
            // control.
            if (m_eventsRegistered)
            {
                Info.IDynParentControl.IResourceView.CurrentISystemConfig.scDBChanged -= CurrentISystemConfig_scDBChanged;
            }
            Ixdalin.StoreManagerUI.IscsiDiscovery.ReceivedData -= OnIscsiDiscovery;
            if (m_timer != null && m_timer.Enabled)
            {
                m_timer.Stop();
            }
            m_eventsRegistered = false;
            // Deactivates the shared formatting object so it no longer refers to this control's
            // storage units.
            DynTargetEditor.LunFormatting?.Activate(null, null, null);
            base.Dispose();
        }

        /// <summary>
        /// The value edited and hold by this control.
        /// </summary>
        public override string GuiValue
        {
            get
            {
                return DControl.GuiValue;
            }

            set
            {
                base.GuiValue = value;
            }
        }
        #endregion

        /// <summary>
        /// Retrieves the luns for the given target by first using the reference to the database element and update it with the
        /// node from treeview.
        /// </summary>
        /// <param name="tNode">The target storage node whose luns shall be displayed</param>
        private void UpdateLuns(Ixdalin.StoreManagerUI.Storage.TargetNode tNode)
        {
            if(Info.IDynParentControl == null || Info.IDynParentControl.IResourceView == null || Info.IDynParentControl.IResourceView.CurrentISystemConfig == null)
            {
                return;
            }
            ISystemConfig currCfg = Info.IDynParentControl.IResourceView.CurrentISystemConfig;

            if (currCfg == null ||
                !(tNode.Parent is Ixdalin.StoreManagerUI.Storage.IscsiNode))
            {
                return; //all required information not available
            }
            Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCiSCSI iSCSI = currCfg.SCStorageCollection.Elements.FirstOrDefault(e => e.ID == (tNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode).IP);
            if(iSCSI == null)
            {
                return;
            }
            Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCTarget sTarget = iSCSI.Elements.FirstOrDefault(e => e.ID == tNode.ID);
            if(sTarget == null)
            {
                return;
            }
            string lunOwner = iSCSI.ID + "/" + tNode.ID;
            if (lunOwner != m_lunItemsOwner)
            {
                m_lunItems = new Dictionary<string, LunItem>();
                m_lunItemsOwner = lunOwner;
            }
            // Built fresh on each call so the view shows exactly the units now in the
            // configuration, in their configured order.
            List<LunItem> tmpLunItems = new List<LunItem>();
            foreach (Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCLun lun in sTarget.Elements)
            {
                if (lun == null)
                {
                    continue;
                }

                LunItem lunItem;
                if (!m_lunItems.TryGetValue(lun.ID, out lunItem))
                {
                    // Without node data no item can be created, so null is added to the list for
                    // that unit.
                    if(tNode.NodeData != null)
                    {
                        lunItem = new LunItem(iSCSI.ID, tNode.NodeData.TargetId, lun.ID, lun.Type);
                        m_lunItems.Add(lun.ID, lunItem);
                    }
                }

                tmpLunItems.Add(lunItem);
            }

            // update list view with collected LunItem instances
            DControl?.SetLuns(tmpLunItems);

            Ixdalin.StoreManagerUI.Storage.IscsiNode iscsiNode = tNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode;
            if (iscsiNode != null && DynTargetEditor.LunFormatting != null)
            {
                // Shares the item dictionary of the shown target with the formatting object.
                DynTargetEditor.LunFormatting.Activate(iscsiNode.IP, tNode.ID, m_lunItems);
            }
        }

        #region IDynControlGroup Members
        /// <summary>
        /// All child dynamic controls.
        /// </summary>
        protected List<IDynControl> m_childControls = new List<IDynControl>();

        /// <summary>
        /// Returns the child dynamic contols.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IDynControl> ChildControls => m_childControls;

        /// <summary>
        /// Adds a new dynamic control to the child list.
        /// </summary>
        /// <param name="control">The dynamic control object to add as interface</param>
        public void AddControl(IDynControl control)
        {
            // Duplicates are ignored, so adding the same control twice leaves one entry.
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        /// <summary>
        /// Removes the given dynamic control from the control list.
        /// </summary>
        /// <param name="control">The dynamic control object to remove as interface</param>
        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        #endregion
    }
}
