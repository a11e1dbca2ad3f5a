/*
 * Hosts the resource views (Devices, My Devices, Preferences), creates each one when it is first
 * requested and shows only the active one. It also stores the selected view, target and tab page
 * so a later session can restore them. LoadResource picks the start view from the saved setting,
 * the external-devices mode, a remote-control command and the allowed-resource mask, activates it
 * and raises ResourceIndexChanged with MainWindow.ResumeUI as the continuation. It can then
 * restore the last selection. SetActiveView saves the outgoing view's settings, swaps the
 * displayed control and suspends the main window UI around the switch. SaveSettings writes the
 * selection and RestoreSession reads it back, while status messages and tree events from the child
 * views are passed on as this control's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Xml.XPath;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class MainViewResource : System.Windows.Forms.UserControl, IMainViewResource
    {
        /// <summary>
        /// Keys in the application config file. This one stores the active view as its CM_Resource
        /// integer, and the others store the restore options and the last selected target, tab page
        /// and database ID.
        /// </summary>
        public static string SelectedResourceView = "/config/ConfigManager/MainViewResource/SelectedTab";
        private static string RestoreLastSelected = "/config/ConfigManager/MainViewResource/RestoreLastSelectedDeviceView";
        private static string RestoreLastSelectedAsk = "/config/ConfigManager/MainViewResource/RestoreLastSelectedDeviceViewShowMsg";
        private static string SelectionMode = "/config/ConfigManager/MainViewResource/SelectedDeviceType";
        private static string SelectedTarget = "/config/ConfigManager/MainViewResource/SelectedDevice";
        private static string SelectedPage = "/config/ConfigManager/MainViewResource/SelectedDeviceTabName";
        private static string SelectedDatabaseID = "/config/ConfigManager/MainViewResource/SelectedDatabaseID";

        /// <summary>
        /// A tab control whose header strip is hidden at run time but stays visible in the
        /// designer.
        /// </summary>
        private class TablessControl : TabControl
        {
            protected override void WndProc(ref Message m)
            {
                // Hide tabs by trapping the TCM_ADJUSTRECT message
                if (m.Msg == 0x1328 && !DesignMode)
                    m.Result = (IntPtr)1;
                else
                    base.WndProc(ref m);
            }
        }

        public event SendStatusMsgEvent SendStatusMsg;

        /// <summary>
        /// Handlers get a continuation to call when done. LoadResource and a switching
        /// SetActiveView pass MainWindow.ResumeUI, which undoes the SuspendUI made just before; the
        /// forceEvent path passes null.
        /// </summary>
        public delegate void ResourceIndexChangedEvent(IResourceView resourceView, Action<IResourceView> continueAction);
        public event ResourceIndexChangedEvent ResourceIndexChanged;

        public delegate void SaveDoneEvent(IResourceView resourceView);

        public delegate void AfterTreeNodesCollapseExpandByUserEvent(IResourceView resourceView);
        public event AfterTreeNodesCollapseExpandByUserEvent AfterTreeNodesCollapseExpandByUser;

        public delegate void TreeReloadedEvent(IResourceView resourceView);
        public event TreeReloadedEvent TreeReloaded;

        /// <summary>
        /// Maps the lower-cased value of the "SelectResource" remote-control command to a resource.
        /// </summary>
        private static Dictionary<string, CM_Resource> ViewNames = new Dictionary<string, CM_Resource>()
        {
            {"devices", CM_Resource.Devices},
            {"systemdevices", CM_Resource.SystemDevices},
            {"system", CM_Resource.Preferences},
        };

        private static string tr(string text)
        {
            return Translator.Translate("MainViewResource", text);
        }

        /// <summary>
        /// Display names, translated through tr when the class is first initialised.
        /// </summary>
        public static Dictionary<CM_Resource, string> PageNames = new Dictionary<CM_Resource, string>
        {
            {CM_Resource.Devices, tr("Devices")},
            {CM_Resource.SystemDevices, tr("My Devices")},
            {CM_Resource.Preferences, tr("Preferences")}
        };


        /// <summary>
        /// Typed accessor. The dictionary indexer throws KeyNotFoundException if InitResource has
        /// not yet created this view, and the as cast yields null if a different view type is
        /// stored.
        /// </summary>
        public FormsDeviceResourceView DeviceResourceView
        {
            get
            {
                return ResourceViews[CM_Resource.Devices] as FormsDeviceResourceView;
            }
        }

        public FormsSystemDeviceResourceView SystemDeviceResourceView
        {
            get
            {
                return ResourceViews[CM_Resource.SystemDevices] as FormsSystemDeviceResourceView;
            }
        }

        public FormsSystemResourceView SystemResourceView
        {
            get
            {
                return ResourceViews[CM_Resource.Preferences] as FormsSystemResourceView;
            }
        }

        public bool CameraSelectionPossbile { get; set; } = true;

        /// <summary>
        /// Filled on demand by InitResource, with one entry per view created so far; SaveSettings
        /// and EnableResource act only on these entries.
        /// </summary>
        private Dictionary<CM_Resource, IFormsResourceView> ResourceViews = new Dictionary<CM_Resource, IFormsResourceView>();

        /// <summary>
        /// True from the start of LoadResource until the first view is shown. While it is set, a
        /// SetActiveView call for a different resource suspends the UI and returns without
        /// switching.
        /// </summary>
        private bool m_init = true;
        /// <summary>
        /// The resources this control can show. They are used to check the start view and as the
        /// iteration set in EnableResource.
        /// </summary>
        private CM_Resource[] KnownResources = new CM_Resource[]
        {
            CM_Resource.Devices,
            CM_Resource.SystemDevices,
            CM_Resource.Preferences            
        };

        /// <summary>
        /// Bit mask ANDed into requested resources; with the default All, nothing is masked out.
        /// </summary>
        private CM_Resource AllowedResource = CM_Resource.All;

        public MainViewResource()
        {
            GlobalState.Instance.MainViewResource = this;

            InitializeComponent();
        }

        #region Vom Komponenten-Designer erzeugter Code

        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainViewResource
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Name = "MainViewResource";
            this.Size = new System.Drawing.Size(192, 264);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion


        /// <summary>
        /// Docks the view's control to fill and adds it only once. A view without a Forms control
        /// is ignored.
        /// </summary>
        public void SetGuiControl(IFormsResourceView resourceView)
        {
            if (resourceView.FormsControl != null)
            {
                resourceView.FormsControl.Dock = DockStyle.Fill;
                if (!Controls.Contains(resourceView.FormsControl))
                {
                    this.Controls.Add(resourceView.FormsControl);
                }
            }
        }

        /// <summary>
        /// Creates the view for a known resource only if none exists yet, and subscribes to its
        /// status messages. For SystemDevices it also subscribes to the tree's collapse/expand and
        /// reload events. Any other value, such as a combined flag, returns without doing anything.
        /// The attach and tree reload at the end run on every call, including for views that
        /// already exist.
        /// </summary>
        public void InitResource(CM_Resource resource)
        {
            if (resource == CM_Resource.Devices)
            {
                IFormsResourceView device;
                if (!ResourceViews.TryGetValue(CM_Resource.Devices, out device))
                {
                    ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, tr("Loading tab 'Devices'"));
                    device = new FormsDeviceResourceView();
                    ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp);
                    device.sendStatusMsg += onSendStatusMsg;

                    ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp);
                    ResourceViews[CM_Resource.Devices] = device;                                         
                }
            }
            else if (resource == CM_Resource.SystemDevices)
            {
                IFormsResourceView systemDevices;
                if (!ResourceViews.TryGetValue(CM_Resource.SystemDevices, out systemDevices))
                {//local system device gui
                    ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, tr("Loading tab 'My Devices'"));
                    systemDevices = new FormsSystemDeviceResourceView();
                    systemDevices.sendStatusMsg += onSendStatusMsg;
                    systemDevices.Tree.afterCollapseExpandByUser += SystemDeviceResourceView_IDBTreeListView_afterCollapseExpandByUser;
                    systemDevices.Tree.treeReloaded += SystemDeviceResourceView_IDBTreeListView_treeReloaded;
                    ResourceViews[CM_Resource.SystemDevices] = systemDevices;                    
                }
            }
            else if (resource == CM_Resource.Preferences)
            {
                IFormsResourceView system;
                if (!ResourceViews.TryGetValue(CM_Resource.Preferences, out system))
                {//System
                    ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, tr("Loading tab 'Preferences'"));
                    system = new FormsSystemResourceView();
                    system.sendStatusMsg += onSendStatusMsg;
                    

                    ResourceViews[CM_Resource.Preferences] = system;
                }
            }
            else
            {
              
                return;
            }
            SetGuiControl(ResourceViews[resource]);
            (ResourceViews[resource].Tree as SCTreeView)?.Reload(false);
        }

        public void SetAllowedResource(CM_Resource resource)
        {
            AllowedResource = resource;
        }

        public void LoadResource()
        {
            m_init = true;
                        
            // The stored integer is cast straight to the enum, and a missing setting gives 0.
            m_activeView = (CM_Resource)Config.GetInt32Value(Config.ConfigFile.AppConfig, SelectedResourceView, 0);

            if (MainStartup.ExternalDevicesMode)
            {
                // In external devices mode we always show the system devices tab
                m_activeView = CM_Resource.SystemDevices;
            }

            // If we are in RemoteControl mode, we can select a view
            if (RemoteControl.Command("SelectResource").Length > 0)
            {
                // TryGetValue writes its out value even on failure, so an unknown name resets
                // m_activeView to the enum default. The KnownResources check below then replaces
                // that with SystemDevices.
                ViewNames.TryGetValue(RemoteControl.Command("SelectResource").ToLower(), out m_activeView);
            }

            // If masking leaves a value that is not in KnownResources, SystemDevices is used
            // instead.
            m_activeView &= AllowedResource;

            if (!KnownResources.Contains(m_activeView))
            {
                m_activeView = CM_Resource.SystemDevices;
            }
            InitResource(m_activeView);                        
            
            // m_activeView already equals the target here, so SetActiveView takes its same-view
            // branch and only shows the control.
            SetActiveView(m_activeView);
            IResourceView view = GetIResourceView(m_activeView);
            // The UI is suspended only when a handler exists, because only that handler gets
            // ResumeUI to undo it.
            if (ResourceIndexChanged != null)
            {
                GlobalState.Instance.MainWindow.SuspendUI(view);
            }
            ResourceIndexChanged?.Invoke(view, GlobalState.Instance.MainWindow.ResumeUI);

            // Cleared before any restore, so later SetActiveView calls switch views normally.
            m_init = false;
            // Library mode and a successful restore from the startup options both skip restoring
            // the last session.
            if (MainStartup.m_library)
            {
                return;
            }

            if (ExternalResource.RestoreFromUrl(MainStartup.Options))
            {
                return;
            }

            // restoreAction runs right away and once more on the selected view's first
            // selectedTargetChanged event. doNotRestore is captured by both runs, so declining the
            // crash prompt also blocks the deferred run.
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, RestoreLastSelected, false))
            {
                bool doNotRestore = false;
                Action restoreAction = () =>
                {
                    if (doNotRestore)
                    {
                        return;
                    }

                    // Check for crash                    
                    if (GlobalState.Instance.MainWindow.LastPID > 0)
                    {
                        GlobalState.Instance.MainWindow.LastPID = -1;
                        DialogResult result = DialogResult.No;
                        if (Config.GetBoolValue(Config.ConfigFile.AppConfig, RestoreLastSelectedAsk, false))
                        {
                            result = TopMostMessageBox.Show(tr("The application stopped responding at the last session.")+"\n"+ tr("Do you want to restore the last view?"),
                                              tr("Question"),
                                              MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }
                        if (result == DialogResult.No)
                        {
                            doNotRestore = true;
                            return;
                        }
                    }
                    // Restore last session
                    RestoreSession();
                };
                var selectedView = GetSelectedIResourceView();
                SelectedTargetChangedEvent selection = null;
                // The variable is declared null first so the lambda can refer to itself when it
                // unsubscribes.
                selection = (IIoTarget dev) => 
                {
                    selectedView.selectedTargetChanged -= selection;
                    restoreAction();
                };
                selectedView.selectedTargetChanged += selection;                                
                restoreAction();
            }
        }

        private CM_Resource m_activeView;

        /// <summary>
        /// Return the IResourceView for a resouce. 
        /// Create it if not exist.
        /// </summary>
        /// <param name="resource"></param>   
        /// <returns></returns>
        public IResourceView GetIResourceView(CM_Resource resource)
        {
            // The request is masked with AllowedResource. A missing view is created by
            // InitResource, run synchronously on the thread of DeviceManager.SynchronizingObject
            // when called from another thread. The result is null if InitResource does not handle
            // the masked value.
            resource &= AllowedResource;
            if (!ResourceViews.TryGetValue(resource, out IFormsResourceView view))
            {
                if (DeviceManager.SynchronizingObject.InvokeRequired)
                {
                    DeviceManager.SynchronizingObject.Invoke(new Action<CM_Resource>(InitResource), new object[] { resource });
                }
                else
                {
                    InitResource(resource);
                }
                ResourceViews.TryGetValue(resource, out view);
            }
            return view;
        }

        public IResourceView GetSelectedIResourceView()
        {
            return GetIResourceView(GetSelectedResource());
        }
        public IFormsResourceView GetFormsIResourceView()
        {
            return GetFormsIResourceView(GetSelectedResource());
        }
        public IFormsResourceView GetFormsIResourceView(CM_Resource resource)
        {
            var view = GetIResourceView(resource);
            return view as IFormsResourceView;
        }


        /// <summary>
        /// Acts on each known resource whose bits are all set in resources; for example, passing
        /// All covers every view already created. Only the view's config control is enabled or
        /// disabled.
        /// </summary>
        public void EnableResource(CM_Resource resources, bool enabled)
        {
            foreach (var resource in KnownResources)
            {
                if ((resource & resources) == resource)
                {
                    // Views that were never created are skipped.
                    if (ResourceViews.ContainsKey(resource) && ResourceViews[resource] != null && ResourceViews[resource].FormsConfigView != null && ResourceViews[resource].FormsConfigView.FormsControl != null)
                    {
                        ResourceViews[resource].FormsConfigView.FormsControl.Enabled = enabled;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the selected Resource.
        /// </summary>
        /// <returns></returns>
        public CM_Resource GetSelectedResource()
        {
            return m_activeView;
        }

        public LogicDynTabPage GetSelectedResourceTabPage()
        {
            IFormsResourceView view = null;
            // Reads ResourceViews directly, so unlike GetIResourceView it never creates a view.
            ResourceViews.TryGetValue(m_activeView, out view);
            if (view != null && view.FormsConfigView != null)
            {
                return view.FormsConfigView.SelectedPage;
            }
            return null;
        }

        public ArrayList GetSelectedDevices(CM_Resource resource)
        {
            return GetSelectedIResourceView().Targets.Devices.ToArrayList();
        }

        /// <summary>
        /// Uses the targets of the currently selected view and returns null when there are no
        /// devices.
        /// </summary>
        public IDevice GetSelectedDevice(CM_Resource resource)
        {
            var target = GetSelectedIResourceView().Targets;
            if (target.Devices.Count() <= 0)
            {
                return null;
            }
            return target.Devices.First();
        }

        /// <summary>
        /// Sets the active resource identified by the resource and shows that 
        /// gui control on the control.
        /// </summary>
        /// <param name="resource">resource type</param>
        /// <param name="forceEvent">if true, the method forces svent at index change</param>
        public void SetActiveView(CM_Resource resource, bool forceEvent = false)
        {
            // Off the UI thread, the call is queued with BeginInvoke and returns at once; the
            // queued call passes forceEvent as false.
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    SetActiveView(resource, false);
                }));
                return;
            }

            // The outgoing view saves its settings first, even when the same resource is requested
            // again.
            IResourceView oldResourceView = GetIResourceView(m_activeView);
            if (oldResourceView != null)
            {
                oldResourceView.SaveSettings();                
            }
            IResourceView resourceView = GetIResourceView(resource);
            // For a switch, the order is: suspend the UI, hide the old view, update m_activeView,
            // show the new view, then raise ResourceIndexChanged with ResumeUI. A copy of the
            // handler is held in rid so the same handlers get both the suspend decision and the
            // event.
            bool suspend = m_activeView != resource;
            var rid = ResourceIndexChanged;
            if (suspend)
            {
                if (rid != null)
                {
                    GlobalState.Instance.MainWindow.SuspendUI(resourceView);
                }

                if (m_init)
                {
                    return;
                }
                SetActiveViewPriv(m_activeView, false);
                m_activeView = resource;
                Logger.LogInfo("Selected resource view tab page \"" + resource.ToString() + "\"");
                SetActiveViewPriv(resource, true);
            }
            else
            {
                SetActiveViewPriv(m_activeView, true);
            }

            // The Preferences view's dynamic layout is initialised on every activation, including
            // repeated activation of the same view.
            if (resource == CM_Resource.Preferences)
            {
                resourceView.IConfigView?.InitDynLayout();
            }
            if (suspend)
            {
                if (rid != null)
                {
                    rid(resourceView, GlobalState.Instance.MainWindow.ResumeUI);
                }
            }
            if (forceEvent)
            {
                ResourceIndexChanged?.Invoke(resourceView, null);
            }
        }

        /// <summary>
        /// Removes all child controls, then adds back the view's control only when on is true. With
        /// on false, the view is just marked inactive and the area stays empty until the next call.
        /// </summary>
        private void SetActiveViewPriv(CM_Resource resource, bool on)
        {
            IFormsResourceView view = null;
            // ...search to the dictionaries for the resource and...
            ResourceViews.TryGetValue(resource, out view);
            // ...remove the control from the view.

            this.Controls.Clear();

            // If there was something...
            if (view != null)
            {
                // ...set it as the controls.
                view.ActiveView = on;
                if (on)
                {
                    if (!Controls.Contains(view.FormsControl))
                    {
                        this.Controls.Add(view.FormsControl);
                    }
                }
            }
        }

        /// <summary>
        /// Always stores the active view index. The target, tab page and selection mode are
        /// collected only when restoring the last selection is enabled; otherwise empty strings
        /// replace the earlier values. The database ID is always stored. Afterwards every created
        /// view and any open grid view save their own settings.
        /// </summary>
        public void SaveSettings()
        {
            Config.SetInt32Value(Config.ConfigFile.AppConfig, SelectedResourceView, (int)m_activeView);

            string targetIdValue = string.Empty;
            string targetType = string.Empty;
            string selectedPage = string.Empty;

            IResourceView resource = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            string selectedDatabaseId = resource != null && resource.CurrentISystemConfig != null 
                                        ? resource.CurrentISystemConfig.ID
                                        : string.Empty;

            GlobalState.Instance.MainWindow.TryGetGridView(out Britetec.VidosLite.ConfigManager.DynLayout.GridView.GridView gridView);
                       
            // Save current selected target
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, RestoreLastSelected, false))
            {                
                IIoTarget target = null;
                // With a grid view open, only its page is stored and no target. Otherwise the page
                // of the active tab is stored, and the view's targets only when such a page
                // exists.
                if (gridView != null)
                {                    
                    selectedPage = gridView.SelectedPageAbsoluteCID;
                }
                else
                {                    
                    var page = GetSelectedResourceTabPage();                    
                    if (page != null)
                    {
                        selectedPage = page.ConfigXmlPage.AbsoluteCID;                        
                        if (resource != null)
                        {
                            target = resource.Targets;
                        }
                    }
                }
                // IDs are joined with "|": device URL IDs in Devices mode, camera sub-device IDs
                // otherwise. For example, devices with IDs A and B give "A|B".
                if (target != null)
                {
                    targetType = target.SelectionMode.ToString();
                    if (resource.Targets.SelectionMode == TargetMode.Devices)
                    {
                        targetIdValue = string.Join("|", target.Devices.Select(d => d.URL.ID));
                    }
                    else
                    {
                        targetIdValue = string.Join("|", target.Cameras.Select(c => SCTreeView.GetSubDeviceID(c)));                        
                    }
                }
            }
            Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/GridViewActive", gridView != null);
            Config.SetValue(Config.ConfigFile.AppConfig, SelectionMode, targetType);
            Config.SetValue(Config.ConfigFile.AppConfig, SelectedTarget, targetIdValue);
            Config.SetValue(Config.ConfigFile.AppConfig, SelectedPage, selectedPage);
            Config.SetValue(Config.ConfigFile.AppConfig, SelectedDatabaseID, selectedDatabaseId);

            foreach (var view in ResourceViews.Values)
            {
                view.SaveSettings();
            }

            if (gridView != null)
            {
                gridView.Save();
            }
        }

        /// <summary>
        /// The remote-control commands SelectDevice, then SelectCamera, take priority over the
        /// saved selection. In those cases selectedPage stays empty and is still assigned to the
        /// tab control.
        /// </summary>
        private void RestoreSession()
        {
            var isGridView = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/GridViewActive", false);
            var selectedPage = string.Empty;
            IoTarget target = null;
            string selectedDatabaseId = "";

            if (RemoteControl.Command("SelectDevice").Length > 0)
            {
                target = new IoTarget(RemoteControl.Command("SelectDevice"), TargetMode.Devices);
            }
            else if (RemoteControl.Command("SelectCamera").Length > 0)
            {
                target = new IoTarget(RemoteControl.Command("SelectCamera"), TargetMode.VideoInputs);
            }
            else
            {
                // An empty or unparsable saved mode becomes TargetMode.Unknown.
                if (!Enum.TryParse(Config.GetValue(Config.ConfigFile.AppConfig, SelectionMode, ""), out TargetMode selectionMode))
                {
                    selectionMode = TargetMode.Unknown;
                }
                target = new IoTarget(Config.GetValue(Config.ConfigFile.AppConfig, SelectedTarget, ""), selectionMode);
                selectedPage = Config.GetValue(Config.ConfigFile.AppConfig, SelectedPage, "");
                selectedDatabaseId = Config.GetValue(Config.ConfigFile.AppConfig, SelectedDatabaseID, "");
            }
            // Returns when the target resolves to neither devices nor cameras.
            if (target.Devices.Count() == 0 && target.Cameras.Count() == 0)
            {
                return;
            }
            IResourceView resource = GetSelectedIResourceView();

            if (resource.IConfigView != null && resource.IConfigView.DynTabControl != null)
            {
                // The tab page is set before the targets are selected in the tree.
                resource.IConfigView.DynTabControl.SelectedPageAbsoluteCID = selectedPage;
            }

            var tree = (resource as IFormsResourceView).Tree;
            tree?.SelectTargets(target);
        }

        /// <summary>
        /// Passes status messages from the child views on to this control's subscribers.
        /// </summary>
        public void onSendStatusMsg(int index, string msg)
        {
            if (SendStatusMsg != null)
            {
                SendStatusMsg(index, msg);
            }
        }

        /// <summary>
        /// Passes on the tree's user collapse/expand event, with the SystemDevices view as its
        /// argument.
        /// </summary>
        private void SystemDeviceResourceView_IDBTreeListView_afterCollapseExpandByUser()
        {
            if (AfterTreeNodesCollapseExpandByUser != null)
            {
                AfterTreeNodesCollapseExpandByUser(ResourceViews[CM_Resource.SystemDevices]);
            }
        }

        /// <summary>
        /// Passes on the tree's reload event, with the SystemDevices view as its argument.
        /// </summary>
        private void SystemDeviceResourceView_IDBTreeListView_treeReloaded()
        {
            if (TreeReloaded != null)
            {
                TreeReloaded(ResourceViews[CM_Resource.SystemDevices]);
            }
        }
    }
}
