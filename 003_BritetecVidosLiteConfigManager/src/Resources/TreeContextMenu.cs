/*
 * Builds the right-click menu of a device tree once and, before each display, decides which of its
 * entries to show for the current selection. The constructor stores the tree and a resource mode,
 * then Init walks the static Structure list, recursing into SubStructure for submenus, creates one
 * ToolStrip item per entry the mode admits, and groups entries under the separators that follow
 * them. Each item's Tag holds a copy of its entry with an action resolved from three per-tree-type
 * dispatch tables, and OnItemClicked runs that action. CheckPopUpMenuDisableCondition hides the
 * top-level items, re-shows entries through SetItemsVisible, which also records them in
 * VisibleItems, then derives submenu parents and separators from that record and returns its
 * count.
 */
namespace Britetec.VidosLite.ConfigManager.Resources
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    using Ixdalin.StoreManagerUI.Storage;
    using DBControls;
    using Devices;
    using DynLayout;
    using Icons;
    using SystemConfig;
    using Britetec.VidosLite.ConfigManager.SystemConfig;
    using Utility;

    /// <summary>
    /// Holds the built menu state for one tree: m_items and m_separators are filled by Init, and
    /// VisibleItems is rebuilt on every CheckPopUpMenuDisableCondition call. Items are added to the
    /// tree's own ContextMenuStrip, so the tree must already have one when the constructor runs.
    /// </summary>
    public class TreeContextMenu
    {
        /// <summary>
        /// One ToolStrip item per MenuItem value built into the menu, submenu children included.
        /// AddItems fills it with Dictionary.Add, which throws on a repeated key, so a value may be
        /// built only once across Structure and its submenus. Entries dropped by the mode filter
        /// and Separator markers have no key here, and lookups for them are ignored.
        /// </summary>
        private Dictionary<MenuItem, ToolStripItem> m_items = new Dictionary<MenuItem, ToolStripItem>();

        /// <summary>
        /// Maps each separator to the values of the entries built between it and the previous
        /// separator of the same list; the separator is shown only when one of those values was
        /// recorded as visible in the current pass.
        /// </summary>
        private Dictionary<ToolStripSeparator, List<MenuItem>> m_separators;

        /// <summary>
        /// Read through m_tree on each access, so m_tree must be assigned before Init runs.
        /// </summary>
        public ContextMenuStrip ContextMenuStrip => m_tree.ContextMenuStrip;

        /// <summary>
        /// Flags an entry's VisibleOn must contain for AddItems to build it; set by the constructor
        /// before Init, so changing it later does not rebuild the menu.
        /// </summary>
        private CM_Resource Mode = CM_Resource.All;

        /// <summary>
        /// Node type value passed to IsType: a selected group node of this type does not get Select
        /// Group, Back Up and Restore at root or group level.
        /// </summary>
        private uint virtualGroup = 0x3800;

        /// <summary>
        /// Tree the menu belongs to; its concrete type decides which action table GetAction uses,
        /// and its selection drives every visibility decision.
        /// </summary>
        private DBTreeListView m_tree;

        /// <summary>
        /// Values marked visible during the current pass, without duplicates. SetItemsVisible adds
        /// to it but never removes, so an entry first shown and then hidden in the same pass stays
        /// counted here, in the returned count, in separator decisions and in CheckSubMenu.
        /// </summary>
        private List<MenuItem> VisibleItems = new List<MenuItem>();

        [Flags]
        public enum Flags
        {
            Expert          = 0,
            NothingSelected = 1,
            NodeSelected    = 2,
            VRMDev          = 3,
            DivarDev        = 4,
            OnvifDev        = 5,
            AllOnline       = 6,
            AllUnlocked     = 7,
            VRMProxy        = 8,
            EncryptionPassed= 9,
            InForcePassMode = 10,
            SingleDevice    = 11,
            SingleLine      = 12,
            SystemDevices   = 13,
            CanWriteToDB    = 14,
            ReadOnlySelectd = 15,
        }

        /// <summary>
        /// Device types for which Show in Web Browser is offered on a single online selection,
        /// independent of the family checks combined with it by OR in that condition.
        /// </summary>
        private Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType[] ShowInBrowser =
        {
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000001,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000002,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000007,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000008,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000A3,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000A5,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000B2,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000B3,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000B5,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000190,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000390,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000290,
        };

        /// <summary>
        /// Device types for which Blink LED is hidden: if any selected device matches one of them,
        /// the entry is not shown.
        /// </summary>
        private Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType[] noBlink =
        {
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020009F6,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000054,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000090,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000049,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000090,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000190,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000390,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000290,
            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020000FE,
        };

        /// <summary>
        /// Submenu children keyed by the parent entry. AddItems recurses into a list when it builds
        /// a parent whose value is a key here, and CheckSubMenu shows every parent except Expert
        /// only when one of its children is recorded. DefaultSettings is both a child of Expert and
        /// a key, so its two reset entries form a nested submenu.
        /// </summary>
        private Dictionary<MenuItem, List<MenuEntry>> SubStructure = new Dictionary<MenuItem, List<MenuEntry>>
        {
            { MenuItem.Node, new List<MenuEntry>()
            {
                new MenuEntry ( MenuItem.NodeExpand, CM_Resource.SystemDevices, tr("Expand Child Nodes"), IconManager.GetImageFromIxdalinFont("\uE17D")),
                new MenuEntry ( MenuItem.NodeCollapse, CM_Resource.SystemDevices, tr("Collapse Child Nodes"), IconManager.GetImageFromIxdalinFont("\uE17B")),
            }},
            { MenuItem.UploadGroup, new List<MenuEntry>() {
                new MenuEntry( MenuItem.UploadFirmware, CM_Resource.All, tr("Firmware..."), image:null),
                new MenuEntry( MenuItem.UploadCertificate, CM_Resource.All, tr("SSL Certificate..."), IconManager.GetImageFromIxdalinFont("\uE0DD")),
                new MenuEntry( MenuItem.UploadStampingBitmap, CM_Resource.All, tr("Display Stamping Logo..."), image:null),
                new MenuEntry( MenuItem.UploadLLM, CM_Resource.All, tr("Large language model..."), image:null),
            }},
            { MenuItem.Download, new List<MenuEntry>()
            {
                new MenuEntry ( MenuItem.DownloadMaintenanceLog, CM_Resource.All, tr("Maintenance Log..."), IconManager.GetImageFromIxdalinFont("\uE131")),
            }},
            { MenuItem.Settings, new List<MenuEntry>()
            {
                new MenuEntry( MenuItem.SettingsDownload, CM_Resource.All, tr("Back Up..."), image:null),
                new MenuEntry( MenuItem.SettingsUpload, CM_Resource.All, tr("Restore..."), image:null),
                new MenuEntry( MenuItem.SettingsDistribute, CM_Resource.All, tr("Transfer..."), image:null),
                new MenuEntry( MenuItem.SettingsReplacement, CM_Resource.All, tr("Replace..."), image:null),
            }},
            { MenuItem.DefaultSettings, new List<MenuEntry>()
            {
                new MenuEntry( MenuItem.SetToDefaults, CM_Resource.All, tr("Set To Defaults"), image:null),
                new MenuEntry( MenuItem.SetToFactoryDefaults, CM_Resource.All, tr("Set To Factory Defaults"), image:null),
            }},
            { MenuItem.CertificatesGroup, new List<MenuEntry>()
            {
                new MenuEntry( MenuItem.ShowCert, CM_Resource.All, tr("Show Certificate..."), IconManager.GetImageFromIxdalinFont("\uE0DD")),
                new MenuEntry( MenuItem.ShowClientCert, CM_Resource.All, tr("Show Client Certificate..."), IconManager.GetImageFromIxdalinFont("\uE0DD")),
                new MenuEntry( MenuItem.CreateCertificate, CM_Resource.All, tr("Create Certificate..."), image:null),
            }},
            { MenuItem.Expert, new List<MenuEntry>()
            {
                new MenuEntry( MenuItem.UseAsOnvif, CM_Resource.All, "Use as ONVIF", image:null),
                new MenuEntry( MenuItem.UseAsRcpp, CM_Resource.All, "Use as RCPP", image:null),
                new MenuEntry( MenuItem.Separator, CM_Resource.All, null, image:null),
                new MenuEntry( MenuItem.WatchRcpPlusLogging, CM_Resource.All, "Watch RCP+ Logging...", image:null),
                new MenuEntry( MenuItem.OpenRcpPlusLogFile, CM_Resource.All, "Open RCP+ Logging File...", image:null),
                new MenuEntry( MenuItem.OpenOnvifLogFile, CM_Resource.All, "Open ONVIF Logging File...", image:null),
                new MenuEntry( MenuItem.OpenRcpPlusLogFileConverted, CM_Resource.All, "Open RCP+ Logging File (converted)...", image:null),
                new MenuEntry( MenuItem.Separator, CM_Resource.All, null, image:null),
                new MenuEntry( MenuItem.StartTelnetSession, CM_Resource.All, "Start Telnet Session...", IconManager.GetImageFromIxdalinFont("\uE2BD")),
                new MenuEntry( MenuItem.StartWebTelnetSession, CM_Resource.All, "Start WEB Telnet Session...", IconManager.GetImageFromIxdalinFont("\uE2BD")),
                new MenuEntry( MenuItem.StartDeviceConsole, CM_Resource.All, "Open Device Console...", IconManager.GetImageFromIxdalinFont("\uE2BD")),
                new MenuEntry( MenuItem.DeviceValueViewer, CM_Resource.All, "Show Device Values...", IconManager.GetImageFromIxdalinFont("\uE08D")),
                new MenuEntry( MenuItem.ShowDebugInfoInWebBrowser, CM_Resource.All, "Show Debug Info in Web Browser...", IconManager.GetImageFromIxdalinFont("\uE0C4")),
                new MenuEntry( MenuItem.WriteURLsToFile, CM_Resource.All, "Write URLs To File...", image:null),
                new MenuEntry( MenuItem.Separator, CM_Resource.All, null, image:null),
                new MenuEntry( MenuItem.ObjectBrowser, CM_Resource.All, "Object browser...", IconManager.GetImageFromIxdalinFont("\uE39B")),
                new MenuEntry( MenuItem.Separator, CM_Resource.All, null, image:null),
                new MenuEntry( MenuItem.ReloadInitialValues, CM_Resource.All, "Refresh Device Info", IconManager.GetImageFromIxdalinFont("\uE21E")),
                new MenuEntry( MenuItem.DefaultSettings, CM_Resource.All, "Default Settings", image:null),
            }},
        };

        /// <summary>
        /// Actions used only when the tree is an SCTreeView; GetAction consults this table before
        /// the general DBTreeListView table.
        /// </summary>
        private Dictionary<MenuItem, Action<SCTreeView>> ScTreeViewActions = new Dictionary<MenuItem, Action<SCTreeView>>
        {
            { MenuItem.SelectGroup, (SCTreeView tree) => { tree.SelectGroup(); }},
            { MenuItem.NodeExpand, (SCTreeView tree) => { tree.NodeExpand(); }},
            { MenuItem.NodeCollapse, (SCTreeView tree) => { tree.NodeCollapse(); }},
            { MenuItem.NewFolder, (SCTreeView tree) => { tree.NewFolder(); }},
            { MenuItem.NewSite, (SCTreeView tree) => { tree.NewSite(); }},
            { MenuItem.NewDevice, (SCTreeView tree) => { tree.NewDevice(); }},
            { MenuItem.NewPool, (SCTreeView tree) => { tree.NewPool(); }},
            { MenuItem.LunAssignment, (SCTreeView tree) => { tree.LunAssignment(); }},
            { MenuItem.Delete, (SCTreeView tree) => { tree.RemoveSelectedNodes(); }},
            { MenuItem.AddiSCSISystem, (SCTreeView tree) => { tree.AddiSCSISystem(); } },
            { MenuItem.RenameFolder, (SCTreeView tree) => { tree.RenameFolder(); } },
            { MenuItem.EnableVideoLine, (SCTreeView tree) => { tree.ToggleVideoLines(true); }},
            { MenuItem.DisableVideoLine, (SCTreeView tree) => { tree.ToggleVideoLines(false); }},
        };

        /// <summary>
        /// Actions available for any tree, looked up after the two tree-specific tables. Each
        /// lambda reads the tree's selection or targets when invoked, so it acts on the state at
        /// click time. Reset runs only after DeviceTools.ConfirmReboot returns true, and the two
        /// defaults entries ask the selected page, if there is one, to show its reset message
        /// afterwards.
        /// </summary>
        private Dictionary<MenuItem, Action<DBTreeListView>> DBTreeListViewActions = new Dictionary<MenuItem, Action<DBTreeListView>>
        {
            { MenuItem.SetSessionAuthentication, (DBTreeListView tree) => { tree.SetSessionAuthentication(); } },
            { MenuItem.StartConfigTool, (DBTreeListView tree) => { tree.GetSelectedDevice().StartDivarConfigTool(); }},
            { MenuItem.CheckForUpdates, (DBTreeListView tree) => { OnlineUpdate.CheckDeviceFirmwareUpdate.Check(tree.GetSelectedDevicesList()); }},
            { MenuItem.UploadFirmware, (DBTreeListView tree) => { FirmwareUpload.FirmwareUploadManager.ShowFirmwareUploadDialog(tree.GetSelectedDevicesList(), null, false); }},
            { MenuItem.UploadCertificate, (DBTreeListView tree) => { tree.GetSelectedDevices().ShowUploadCertificatesDialog(tree); }},
            { MenuItem.UploadStampingBitmap, (DBTreeListView tree) => { tree.GetSelectedDevices().ShowUploadStampingBitmap(tree); }},
            { MenuItem.UploadLLM, (DBTreeListView tree) => { tree.GetSelectedDevices().ShowUploadLLM(tree); }},
            { MenuItem.DownloadMaintenanceLog, (DBTreeListView tree) => { tree.GetSelectedDevices().Download(tree); }},
            { MenuItem.SettingsDownload, (DBTreeListView tree) => { Components.Repository.DownloadToRepoDialog.Show(tree.RetrieveDevicesFromStructure(), string.Empty); }},
            { MenuItem.SettingsUpload, (DBTreeListView tree) => { Components.Repository.BaseLineView.ShowRepository(tree.RetrieveDevicesFromStructure(), restoreMode: true); } },
            { MenuItem.SettingsDistribute, (DBTreeListView tree) => { new Components.Repository.TransferDialog(tree.GetSelectedDevicesList()).ShowDialog(); } },
            { MenuItem.SettingsReplacement, (DBTreeListView tree) => { new Dialogs.DeviceReplacementDialog(tree.GetSelectedDevice(), tree.CurrentISystemConfig).ShowDialog(); } },
            { MenuItem.UseAsOnvif, (DBTreeListView tree) => { tree.SetAsOnvifDevices(true); } },
            { MenuItem.UseAsRcpp, (DBTreeListView tree) => { tree.SetAsOnvifDevices(false); } },
            { MenuItem.ShowNetworkSettingsDialog, (DBTreeListView tree) => { tree.GetSelectedDevices().ShowNetworkSettingsDialog(tree.CurrentISystemConfig?.ID); }},
            { MenuItem.ShowInWebBrowser, (DBTreeListView tree) => { tree.GetSelectedDevice().ShowInWebBrowser(); }},
            { MenuItem.ShowSettingsInWebBrowser, (DBTreeListView tree) => { tree.GetSelectedDevice().ShowSettingsInWebBrowser(); }},
            { MenuItem.ShowLogExportInWebBrowser, (DBTreeListView tree) => { tree.GetSelectedDevice().ShowLogExportInWebBrowser(); }},
            { MenuItem.ShowCert, (DBTreeListView tree) => { tree.GetSelectedDevicesList().ShowServerCerts(tree.Handle); }},
            { MenuItem.ShowClientCert, (DBTreeListView tree) => { tree.GetSelectedDevicesList().ShowClinetCerts(tree.Handle); }},
            { MenuItem.CreateCertificate, (DBTreeListView tree) => { Dialogs.CertificatesCreatorDialog.ShowCertificatesCreatorDialog(tree.Targets); }},
            { MenuItem.DeviceInfo, (DBTreeListView tree) => { tree.GetSelectedDevice().DeviceInfo(tree.CurrentISystemConfig); }},
            { MenuItem.ObjectBrowser, (DBTreeListView tree) => { Dialogs.ObjectBrowserDialogLoader.Load(tree.GetSelectedDevice()); }},
            { MenuItem.BlinkPowerLed, (DBTreeListView tree) => { tree.GetSelectedDevicesList().BlinkPowerLed(); }},
            { MenuItem.ReloadInitialValues, (DBTreeListView tree) => { tree.GetSelectedDevicesList().ReloadInitialValues(); }},
            { MenuItem.Reset, (DBTreeListView tree) => { if (DeviceTools.ConfirmReboot()) DeviceTools.ResetDevices(tree.ResourceView); }},
            { MenuItem.SetToDefaults, (DBTreeListView tree) => { tree.GetSelectedDevicesList().SetHardwareToDefaults(); tree.ResourceView?.SelectedPage?.ShowResetDevicesMessage(); }},
            { MenuItem.SetToFactoryDefaults, (DBTreeListView tree) => { tree.GetSelectedDevicesList().SetHardwareToFactoryDefaults(); tree.ResourceView?.SelectedPage?.ShowResetDevicesMessage(); }},
            { MenuItem.Ping, (DBTreeListView tree) => { tree.GetSelectedDevice().PingDevice(); }},
            { MenuItem.WatchRcpPlusLogging, (DBTreeListView tree) => { tree.GetSelectedDevice().WatchRcpPlusLogging(); }},
            { MenuItem.OpenRcpPlusLogFile, (DBTreeListView tree) => { tree.GetSelectedDevice().OpenRcpPlusLogFile(); }},
            { MenuItem.OpenOnvifLogFile, (DBTreeListView tree) => { tree.GetSelectedDevice().OpenOnvifLogFile(); } },
            { MenuItem.OpenRcpPlusLogFileConverted, (DBTreeListView tree) => { tree.GetSelectedDevice().OpenRcpPlusLogFileConverted(); }},
            { MenuItem.StartTelnetSession, (DBTreeListView tree) => { tree.GetSelectedDevice().StartTelnetSession(); }},
            { MenuItem.StartWebTelnetSession, (DBTreeListView tree) => { tree.GetSelectedDevice().ShowInWebBrowser("/terminal.htm"); }},
            { MenuItem.StartDeviceConsole, (DBTreeListView tree) => { tree.GetSelectedDevicesList().StartDeviceConsole(tree.CurrentISystemConfig); }},
            { MenuItem.ShowLiveVideoDialog, (DBTreeListView tree) => { tree.Targets.ShowLiveVideoDialog(); }},
            { MenuItem.DeviceValueViewer, (DBTreeListView tree) => { tree.GetSelectedDevice().ShowDeviceValueViewer(); }},
            { MenuItem.ShowDebugInfoInWebBrowser, (DBTreeListView tree) => { tree.GetSelectedDevice().ShowDebugInfoInWebBrowser(); }},
            { MenuItem.WriteURLsToFile, (DBTreeListView tree) => { tree.GetSelectedDevicesList().WriteURLsToFile(); }},
        };

        /// <summary>
        /// Actions used only when the tree is an NSTreeListView, checked after the SCTreeView
        /// table.
        /// </summary>
        private Dictionary<MenuItem, Action<NSTreeListView>> NSTreeListViewActions = new Dictionary<MenuItem, Action<NSTreeListView>>
        {
            { MenuItem.AddToSystem, (NSTreeListView tree) => { tree.AddToSystem(); }},
            { MenuItem.UnHighlight, (NSTreeListView tree) => { tree.UnHighlight(); }},
        };

        /// <summary>
        /// Read from the tree on each access and may be null, so the code below tests it before
        /// use.
        /// </summary>
        protected ISystemConfig Systemconfig => m_tree.CurrentISystemConfig;

        /// <summary>
        /// Mode and m_tree are assigned before Init because AddItems filters entries by Mode and
        /// reaches the menu strip through m_tree.
        /// </summary>
        public TreeContextMenu(DBTreeListView tree, CM_Resource resource)
        {
            Mode = resource;
            m_tree = tree;

            Init();
        }

        /// <summary>
        /// Top-level layout in display order, shared by all instances. Separator entries only mark
        /// group boundaries: AddItems creates a separator only if an entry was built since the
        /// previous boundary, so leading or repeated separators and those after a fully filtered
        /// group disappear. Entries whose value is a SubStructure key become submenu parents.
        /// </summary>
        private static List<MenuEntry> Structure = new List<MenuEntry>
        {
            new MenuEntry( MenuItem.Expert, CM_Resource.All, "Expert", image:null),

            new MenuEntry( MenuItem.AddToSystem, CM_Resource.Devices, tr("Add to System..."), image:null),

            new MenuEntry( MenuItem.SelectGroup, CM_Resource.SystemDevices, tr("Select Group"), image:null),
            new MenuEntry( MenuItem.Node, CM_Resource.SystemDevices, tr("Node"), image:null),
            new MenuEntry( MenuItem.Separator, CM_Resource.All, null, image:null),

            new MenuEntry ( MenuItem.NewFolder, CM_Resource.SystemDevices, tr("New Group..."), IconManager.GetImageFromIxdalinFont("\uE17B")),
            new MenuEntry ( MenuItem.NewSite, CM_Resource.SystemDevices, tr("New Site..."), IconManager.GetImageFromIxdalinFont("\uE1C3")),
            new MenuEntry ( MenuItem.NewDevice, CM_Resource.SystemDevices, tr("New Device..."), IconManager.GetImageFromIxdalinFont("\uE144")),
            new MenuEntry ( MenuItem.NewPool, CM_Resource.SystemDevices, tr("New Pool..."), IconManager.GetImageFromIxdalinFont("\uE087")),
            new MenuEntry ( MenuItem.LunAssignment, CM_Resource.SystemDevices, tr("LUN Assignment..."), IconManager.GetImageFromIxdalinFont("\uE441")),
            new MenuEntry ( MenuItem.Delete, CM_Resource.SystemDevices, tr("Delete"), IconManager.GetImageFromIxdalinFont("\uE118")),
            new MenuEntry ( MenuItem.Separator, CM_Resource.All, null, image:null),
            new MenuEntry ( MenuItem.AddiSCSISystem, CM_Resource.SystemDevices, tr("Add iSCSI System..."), IconManager.GetImageFromIxdalinFont("\uE087")),
            new MenuEntry ( MenuItem.RenameFolder, CM_Resource.SystemDevices, tr("Rename"), IconManager.GetImageFromIxdalinFont("\uE152")),
            new MenuEntry ( MenuItem.SwitchFolderSite, CM_Resource.SystemDevices, tr("Site"), IconManager.GetImageFromIxdalinFont("\uE1C3")),

            new MenuEntry ( MenuItem.SetSessionAuthentication, CM_Resource.Devices, tr("Set Session Authentication..."), IconManager.GetImageFromIxdalinFont("\uE1C9")),

            new MenuEntry ( MenuItem.StartConfigTool, CM_Resource.All, tr("Configure..."), image:null),
            new MenuEntry ( MenuItem.CheckForUpdates, CM_Resource.All, tr("Check for updates..."), image:null),

            new MenuEntry (MenuItem.UploadGroup, CM_Resource.All, tr("File Upload"), IconManager.GetImageFromIxdalinFont("\uE299")),
            new MenuEntry (MenuItem.Download, CM_Resource.All, tr("File Download"), IconManager.GetImageFromIxdalinFont("\uE149")),
            new MenuEntry (MenuItem.Settings, CM_Resource.All, tr("Settings"), image:null),

            new MenuEntry( MenuItem.ShowNetworkSettingsDialog, CM_Resource.All, tr("Device Network Settings..."), IconManager.GetImageFromIxdalinFont("\uE121") ),

            new MenuEntry ( MenuItem.CertificatesGroup, CM_Resource.All, tr("Certificates"), IconManager.GetImageFromIxdalinFont("\uE0DD")),

            new MenuEntry ( MenuItem.Separator, CM_Resource.All, null, image:null),

            new MenuEntry ( MenuItem.EnableVideoLine, CM_Resource.SystemDevices, tr("Enable input..."), image:null),
            new MenuEntry ( MenuItem.DisableVideoLine, CM_Resource.SystemDevices, tr("Disable input..."), IconManager.GetImageFromIxdalinFont("\uE2A9")),

            new MenuEntry ( MenuItem.ShowLiveVideoDialog, CM_Resource.All, tr("Show Live Video..."), IconManager.GetImageFromIxdalinFont("\uE2A8")),

            new MenuEntry ( MenuItem.ShowInWebBrowser, CM_Resource.All, tr("Show in Web Browser..."), IconManager.GetImageFromIxdalinFont("\uE2BC")),
            new MenuEntry ( MenuItem.ShowSettingsInWebBrowser, CM_Resource.All, tr("Show Settings in Web Browser..."), IconManager.GetImageFromIxdalinFont("\uE2BC")),
            new MenuEntry ( MenuItem.ShowLogExportInWebBrowser, CM_Resource.All, tr("Show VRM Log Export in Web Browser..."), IconManager.GetImageFromIxdalinFont("\uE2BC")),

            new MenuEntry ( MenuItem.Separator, CM_Resource.All, null, image:null),

            new MenuEntry ( MenuItem.DeviceInfo, CM_Resource.All, tr("Device Info..."), IconManager.GetImageFromIxdalinFont("\uE8AB")),

            new MenuEntry ( MenuItem.Separator, CM_Resource.All, null, image:null),

            new MenuEntry ( MenuItem.BlinkPowerLed, CM_Resource.All, tr("Blink LED"), IconManager.GetImageFromIxdalinFont("\uE454")),
            new MenuEntry ( MenuItem.UnHighlight, CM_Resource.Devices, "Unhighlight", image:null),
            new MenuEntry ( MenuItem.Reset, CM_Resource.All, tr("Restart"), IconManager.GetImageFromIxdalinFont("\uE222")),
            new MenuEntry ( MenuItem.Ping, CM_Resource.All, tr("Ping"), image:null),
            new MenuEntry ( MenuItem.Separator, CM_Resource.All, null, image:null),
        };

        /// <summary>
        /// Identifies menu entries and keys every lookup table; Separator is zero and serves only
        /// as a boundary marker in the structure lists, never as an item key.
        /// </summary>
        public enum MenuItem : uint
        {
            Separator = (uint)0,
            AddToSystem,
            UnHighlight,
            SelectGroup,
            Node,
            NodeExpand,
            NodeCollapse,
            NewFolder,
            NewSite,
            NewDevice,
            NewPool,
            LunAssignment,
            Delete,
            AddiSCSISystem,
            RenameFolder,
            SwitchFolderSite,
            EnableVideoLine,
            DisableVideoLine,
            SetSessionAuthentication,
            StartConfigTool,
            Settings,
            SettingsDownload,
            SettingsUpload,
            SettingsDistribute,
            SettingsReplacement,
            ShowNetworkSettingsDialog,
            UseAsOnvif,
            UseAsRcpp,
            DeviceInfo,
            ShowCert,
            ShowClientCert,
            ObjectBrowser,
            BlinkPowerLed,
            ReloadInitialValues,
            Reset,
            DefaultSettings,
            CertificatesGroup,
            CreateCertificate,
            SetToDefaults,
            SetToFactoryDefaults,
            Ping,
            ShowInWebBrowser,
            ShowSettingsInWebBrowser,
            ShowLogExportInWebBrowser,
            StartTelnetSession,
            StartWebTelnetSession,
            StartDeviceConsole,
            ShowLiveVideoDialog,
            WatchRcpPlusLogging,
            OpenRcpPlusLogFile,
            OpenRcpPlusLogFileConverted,
            OpenOnvifLogFile,
            DeviceValueViewer,
            ShowDebugInfoInWebBrowser,
            WriteURLsToFile,
            UploadCertificate,
            UploadGroup,
            UploadFirmware,
            UploadStampingBitmap,
            UploadLLM,
            Download,
            DownloadMaintenanceLog,
            Expert,
            CheckForUpdates,
        }

        /// <summary>
        /// One declared menu entry: its identity, the Mode flags it is built for, its caption and
        /// icon, and, on the copies stored in item tags, the click action.
        /// </summary>
        private class MenuEntry
        {
            public MenuItem Item;
            public CM_Resource VisibleOn = CM_Resource.All;
            public string Name;
            public Image Image;
            public Action action;

            /// <summary>
            /// VisibleOn defaults to CM_Resource.All; action stays null here and is set by
            /// CreateItem on a copy.
            /// </summary>
            public MenuEntry (MenuItem item, CM_Resource visibleOn = CM_Resource.All, string name = null, Image image = null)
            {
                Item = item;
                Name = name;
                Image = image;
                VisibleOn = visibleOn;
            }

            /// <summary>
            /// Used by CreateItem so the action can be stored per item without changing the shared
            /// declaration; VisibleOn keeps its field default because the copy is read only for
            /// dispatch, after filtering is done.
            /// </summary>
            public MenuEntry (MenuEntry other)
            {
                Item = other.Item;
                Name = other.Name;
                Image = other.Image;
                action = other.action;
            }
        }

        /// <summary>
        /// Returns a parameterless wrapper around the table action for item, or null when no table
        /// has one. The SCTreeView and NSTreeListView tables win over the general table when the
        /// tree has that type; for example NodeExpand resolves only for an SCTreeView, while
        /// UploadFirmware resolves for any tree. The wrapper reads and casts m_tree when invoked.
        /// </summary>
        private Action GetAction (MenuItem item)
        {
            if (m_tree is SCTreeView && ScTreeViewActions.TryGetValue(item, out Action<SCTreeView> actionSC))
                return () => { actionSC.Invoke(m_tree as SCTreeView); };

            if (m_tree is NSTreeListView && NSTreeListViewActions.TryGetValue(item, out Action<NSTreeListView> actionNS))
                return () => { actionNS.Invoke(m_tree as NSTreeListView); };

            if (DBTreeListViewActions.TryGetValue(item, out Action<DBTreeListView> actionDB))
                return () => { actionDB.Invoke(m_tree); };

            // Entries with no table action, such as the parent UploadGroup, get null and clicking
            // them does nothing.
            return null;
        }

        /// <summary>
        /// Builds one menu item with its caption; the icon is assigned only when the entry has one.
        /// </summary>
        private ToolStripMenuItem CreateItem (MenuEntry entry)
        {
            var item = new ToolStripMenuItem();
            item.Text = entry.Name;

            if (entry.Image != null) {
                item.Image = entry.Image;
            }

            // A copy goes into Tag because Structure is static and shared, while the resolved
            // action depends on this instance's tree type.
            var newEntry = new MenuEntry (entry);
            newEntry.action = GetAction( entry.Item );
            item.Tag = newEntry;
            // Every created item, parents included, routes clicks through OnItemClicked, which
            // reads the Tag set above.
            item.Click += OnItemClicked;
            return item;
        }

        /// <summary>
        /// Marks the given entries shown or hidden. Showing also records the value in VisibleItems
        /// once; hiding leaves the record untouched. Values with no built item, dropped by Mode,
        /// are still recorded when shown, so they count towards the return value and can make a
        /// submenu parent visible.
        /// </summary>
        private void SetItemsVisible (bool visible, params MenuItem[] items)
        {
            ToolStripItem item = null;
            foreach (var v in items) {

                if ( visible && ! VisibleItems.Contains( v ) ) {
                    VisibleItems.Add( v );
                }

                if ( m_items.TryGetValue (v, out item) ) {
                    if ( item != null) {
                        item.Visible = visible;
                    }
                }
            }
        }

        /// <summary>
        /// Decides Configure... for the single selected device of a Divar-family selection. The two
        /// line types declared below need an authenticated device; seven further types qualify
        /// unconditionally; any other type needs both a non-empty DivarConfigToolExe setting and an
        /// authenticated device.
        /// </summary>
        private bool DivarConfigVisible (Resources.Devices.IDevice device)
        {
            const Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType line =
                (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000001;
            const Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType transcoderLine =
                (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000002;

            switch (device.Type)
            {
                case line:
                case transcoderLine:
                    return device.Status == Resources.Devices.DeviceStatus.Authenticated;

                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000007:
                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F000008:
                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000A3:
                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000A5:
                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000B2:
                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000B3:
                case (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x0F0000B5:
                    return true;

                default:
                    return Settings.Settings.DivarConfigToolExe.Length > 0
                        && device.Status == Resources.Devices.DeviceStatus.Authenticated;
            }
        }

        /// <summary>
        /// Returns false when the entry was not built or is not a checkable menu item; otherwise
        /// its current Checked state.
        /// </summary>
        public bool IsChecked (MenuItem item)
        {
            ToolStripItem found = null;
            if (m_items.TryGetValue (item, out found)) {
                var tsmi = found as ToolStripMenuItem;
                if (tsmi == null)
                    return false;

                return tsmi.Checked;
            }

            return false;
        }

        /// <summary>
        /// Sets the check mark of a built entry; an unbuilt value is ignored without error.
        /// </summary>
        public void Check (bool @checked, MenuItem item)
        {
            ToolStripItem found = null;
            if (m_items.TryGetValue( item, out found )) {

                var tsmi = found as ToolStripMenuItem;
                if (tsmi != null) {

                    tsmi.Checked = @checked;
                }
            }
        }

        /// <summary>
        /// Recomputes entry visibility for the current selection and returns how many distinct
        /// values were recorded. Layout stays suspended for the whole pass and is resumed at the
        /// end. Example: with no node selected in the Devices view of a writable database, only New
        /// Device is recorded and the result is 1.
        /// </summary>
        public int CheckPopUpMenuDisableCondition ()
        {
            // Every top-level item, separators included, starts hidden and reappears only if
            // marked below; submenu children are not reset here and keep their state until marked
            // again.
            ContextMenuStrip.SuspendLayout();
            VisibleItems.Clear();

            foreach (ToolStripItem i in m_tree.ContextMenuStrip.Items) {
                i.Visible = false;
            }

            // Empty selection: only creation entries are considered, each shown only when the
            // database is writable, and the method returns before separators and submenu parents
            // are recomputed, so those stay hidden from the loop above. A read-only database gives
            // 0.
            if (m_tree.SelectedNode == null)
            {
                if (m_tree.ViewStyle == SCTreeView.ViewStyleEn.Devices) {
                    SetItemsVisible(m_tree.IsDbWritable, MenuItem.NewDevice);
                } else {
                    SetItemsVisible(m_tree.IsDbWritable, MenuItem.NewFolder, MenuItem.NewSite, MenuItem.NewDevice);
                }
                ContextMenuStrip.ResumeLayout();
                return VisibleItems.Count;
            }

            // Two filtered views of the selection obtained with different node-kind arguments:
            // groups is read only by the pool Delete rule, nodes only by the read-only check
            // below.
            var groups = m_tree.GetSelectedNodesList (null, 2u);
            var nodes = m_tree.GetSelectedNodesList (null, 4u);
            var devlist = m_tree.GetSelectedDevices();
            var deviceList = devlist.Cast<Resources.Devices.IDevice>();
            // First target device or null; several single-device rules read properties from it
            // rather than from devlist.
            var anyTarget = m_tree.Targets.Devices.FirstOrDefault();
            // True when at least one selected node is an SCTreeNode flagged read-only; the Delete
            // rules that test it then hide Delete.
            var anyNode = nodes.Any( n => n is SCTreeNode && (n as SCTreeNode).ReadOnly);

            // Compares the number of camera-capable or CPP_ENC target devices with the number of
            // selected devices. Example: three selected devices and three matching targets give
            // true; two matching out of three give false.
            var CameoCapable = m_tree.Targets.Devices.Where(d => d.TypeInfo.FeatureSet.HasFlag(Resources.Devices.DeviceFeature.Camera) || d.TypeInfo.Platform == Resources.Devices.DTPlatform.CPP_ENC).Count() == deviceList.Count();
            var hasVRM = deviceList.HasFamily(Resources.Devices.DTPlatform.VRM);
            var hasDivar = deviceList.HasFamily(Resources.Devices.DTPlatform.DivarAN3k5k) || deviceList.HasFamily(Resources.Devices.DTPlatform.DivarAnalog) || deviceList.HasFamily(Resources.Devices.DTPlatform.DiBos);
            var hasGartevo = deviceList.HasFamily(Resources.Devices.DTPlatform.Gartevo);
            var hasOnvif = deviceList.HasFamily(Resources.Devices.DTPlatform.Onvif);
            var hasVRM_NVR = deviceList.HasFamily(Resources.Devices.DTPlatform.VRM_Proxy);

            // Certificate-managed families (VRM proxy, Divar family, Gartevo) are treated as one
            // group. Reset and the telnet entries are hidden for all of them.
            var hasCertificates = hasVRM_NVR || hasDivar || hasGartevo;
            // isOnline requires all selected devices online and gates the certificate, backup,
            // single-device, firmware and expert default entries.
            var isOnline = devlist.AllDevicesOnline(false);
            var isUnlocked = devlist.AllDevicesUnlocked(false);
            // True when the tree targets devices rather than another selection mode; most device
            // actions and Delete depend on it.
            var targetDevices = m_tree.Targets.SelectionMode == Britetec.VidosLite.ConfigManager.Controls.TargetMode.Devices ? true : false;
            // True when any target is an iSCSI device, which sends the whole pass to the root and
            // group branch below even when devices are selected.
            var isiSCSI = m_tree.Targets.Devices.Where(d => d is Resources.Devices.IscsiDevice).Count() >= 1 ? true : false;
            bool encryptionPassed = Utility.CMSecurity.EncryptionPassed (devlist);
            bool inForcePassMode = devlist.DeviceIsInForcePwdMode();

            // Cameras of the current targets, read only to decide the Enable input and Disable
            // input entries.
            var cams2 = m_tree.Targets.Cameras;

            // device independent commands

            SetItemsVisible( devlist.IsPossibleDownloadMaintenanceLog(), MenuItem.Download, MenuItem.DownloadMaintenanceLog );

            // Null when the selected node is not a DBTreeListViewNode, in which case the node
            // checks below are skipped. Group and storage manager nodes get the Node submenu with
            // whichever of Expand and Collapse matches the node's Expanded state.
            var sn = m_tree.SelectedNode as DBTreeListViewNode;
            if ( sn != null ) {
                if ( sn.IsType( SCTreeNodeType.Group ) ||
                    sn.IsType( SCTreeNodeType.StorageManager ) ) {
                    SetItemsVisible( true, MenuItem.Node );
                    SetItemsVisible( sn.Expanded, MenuItem.NodeCollapse );
                    SetItemsVisible( ! sn.Expanded, MenuItem.NodeExpand );
                }
            }

            // Add to System needs every distinct selected device class to be iSCSI. Example:
            // classes {Iscsi} give 1 == 1 and show it; {Iscsi, Rcpp} give 1 != 2 and hide it; an
            // empty selection gives 0 and hides it. It also needs the Devices mode and the Devices
            // view.
            var deviceClasses = deviceList.Select (d => d.DeviceClassType).Distinct().ToList();
            int isScsiDevs = deviceClasses.Count( p => p == Resources.Devices.DeviceClassType.Iscsi );
            SetItemsVisible( Mode == CM_Resource.Devices && m_tree.ViewStyle == SCTreeView.ViewStyleEn.Devices
                && isScsiDevs > 0 && isScsiDevs == deviceClasses.Count, MenuItem.AddToSystem );

            // Device branch: some devices selected and no iSCSI target. NodeCollapse is evaluated
            // again here; if it was marked visible above, a false here hides the item but keeps it
            // recorded.
            if ( ! isiSCSI && devlist.Count > 0 ) {
                SetItemsVisible( sn != null && sn.Expanded, MenuItem.NodeCollapse);

                // Session authentication needs at least one online device, not all, and is hidden
                // for CBS trees.
                SetItemsVisible( devlist.Cast<Resources.Devices.IDevice>().Any( d => d.Status == Resources.Devices.DeviceStatus.Online ) && ! m_tree.IsCBS, MenuItem.SetSessionAuthentication );

                bool serverCertsPossible = false;
                bool clientCertPossible = false;
                // Each flag becomes true if at least one device has TLS info with a non-empty
                // certificate collection whose first element is non-null; devices without TLS info
                // contribute nothing.
                foreach (Resources.Devices.IDevice d in devlist) {
                    if (d.TLS != null) {
                        serverCertsPossible |= d.TLS.ServerCertificate != null
                            && d.TLS.ServerCertificate.Count() > 0 && d.TLS.ServerCertificate.FirstOrDefault() != null;
                        clientCertPossible |= d.TLS.ClientCertificate != null
                            && d.TLS.ClientCertificate.Count() > 0 && d.TLS.ClientCertificate.FirstOrDefault() != null;
                    }
                }

                // With all devices online, Create Certificate is offered and the two Show entries
                // follow the flags above; the Certificates parent is decided again later by
                // CheckSubMenu.
                if ( isOnline ) {
                    SetItemsVisible( true, MenuItem.CertificatesGroup );
                    SetItemsVisible( true, MenuItem.CreateCertificate );
                    SetItemsVisible( serverCertsPossible, MenuItem.ShowCert );
                    SetItemsVisible( clientCertPossible, MenuItem.ShowClientCert );
                }

                // Video input entries are considered outside device-selection mode when cameras
                // are targeted. A camera counts as enabled when the system configuration lists it
                // with an empty or "1" Configured value; cameras missing from the configuration,
                // or all cameras when there is none, count as disabled. Example: 3 cameras with 2
                // enabled show both entries, 3 enabled show only Disable, 0 enabled only Enable.
                // VRM proxy selections skip both.
                if ( ! targetDevices && cams2.Count() > 0 ) {

                    int enabled = 0;
                    int cnt = cams2.Count();
                    if ( Systemconfig != null ) {
                        foreach ( Resources.Devices.Camera cam in cams2 ) {
                            var scDev = Systemconfig.GetDeviceByUrlID( cam.Device.URL.ID );
                            if ( scDev != null ) {
                                var scCam = scDev.GetCamera( cam.ID);
                                if ( scCam != null ) {
                                    if ( string.IsNullOrEmpty( scCam.Configured ) || scCam.Configured == "1" ) {
                                        enabled++;
                                    }
                                }
                            }
                        }
                    }

                    if ( !hasVRM_NVR ) {
                        SetItemsVisible( enabled < cnt, MenuItem.EnableVideoLine );
                        SetItemsVisible( enabled > 0, MenuItem.DisableVideoLine );
                    }
                }

                // In the devices editor, New Pool follows the first target's SWVersionInt being at
                // least 768, and Delete needs a writable database and no read-only node; the
                // remaining device rules below are not applied in this view.
                if ( m_tree.ViewStyle == SCTreeView.ViewStyleEn.DevicesEditor ) {

                    // pools
                    SetItemsVisible (anyTarget != null ? !( anyTarget.SWVersionInt < 768 ) : false, MenuItem.NewPool);
                    SetItemsVisible( ! anyNode && m_tree.IsDbWritable, MenuItem.Delete);
                } else {
                    // server and file config

                    if (m_tree.IsDbWritable) {
                        // Delete starts from device-selection mode and is withdrawn for CBS trees
                        // and for the device hosting a root server configuration of the storage
                        // manager family, matched by the first target's URL ID equalling the
                        // configuration ID. It also needs no read-only node.
                        var sManager = targetDevices;
                        var sConfig = Systemconfig;
                        if ( sConfig != null && sConfig.IsRootConfig && sConfig.Type == SCDBType.Server && sConfig.Device != null
                            && sConfig.Device.IsStorageManagerFamily && anyTarget != null && anyTarget.URL.ID == sConfig.ID ) {
                            sManager = false;
                        }

                        if ( m_tree.IsCBS )
                            sManager = false;

                        SetItemsVisible(sManager && ! anyNode, MenuItem.Delete);
                    }

                    // Single-device rules read anyTarget: New Pool needs a storage manager family
                    // device with SWVersionInt of at least 768, and Configure... is decided by
                    // DivarConfigVisible only for Divar-family selections.
                    if ( devlist.Count == 1 && anyTarget != null) {

                        SetItemsVisible( anyTarget.IsStorageManagerFamily && ! ( anyTarget.SWVersionInt < 768 ), MenuItem.NewPool );

                        if ( hasDivar ) {
                            SetItemsVisible(DivarConfigVisible( anyTarget ), MenuItem.StartConfigTool);
                        }
                    }

                    // Back Up, Restore, Transfer and Replace need no forced-password mode, a
                    // passed encryption check, no VRM proxy, Divar or Gartevo device, all devices
                    // unlocked, device-selection mode and CameoCapable. Back Up and Restore then
                    // need all online; Transfer also needs no ONVIF device.
                    if( !inForcePassMode && encryptionPassed && !hasVRM_NVR && !hasDivar && !hasGartevo && isUnlocked && targetDevices) {

                        if ( CameoCapable ) {

                            SetItemsVisible( isOnline, MenuItem.SettingsDownload, MenuItem.SettingsUpload);
                            SetItemsVisible( isOnline && ! hasOnvif, MenuItem.SettingsDistribute);

                            // Replace needs exactly one device: on a server configuration whose
                            // device has SWVersionInt of at least 881, or on a file configuration
                            // when the device is not managed by VRM. Another configuration type,
                            // no configuration or an ONVIF device leaves it hidden. Example: a
                            // file configuration with one unmanaged device gives to = true.
                            bool to = false;
                            if ( Systemconfig != null ) {
                                if ( Systemconfig.Type == SCDBType.Server && Systemconfig.Device.SWVersionInt >= 881 ) {
                                    to = devlist.Count == 1;
                                } else if ( Systemconfig.Type == SCDBType.File ) {
                                    to = !devlist.DeviceIsManagedByVRM() && devlist.Count == 1;
                                }
                            }

                            SetItemsVisible( to && ! hasOnvif, MenuItem.SettingsReplacement );
                        }
                    }

                    // Switching to ONVIF needs a camera-capable selection without ONVIF devices;
                    // switching back to RCPP appears as soon as any ONVIF device is selected, so a
                    // mixed selection shows only the RCPP entry.
                    SetItemsVisible( CameoCapable && ! hasOnvif, MenuItem.UseAsOnvif );
                    SetItemsVisible( hasOnvif, MenuItem.UseAsRcpp );

                    // Network settings are excluded for VRM proxy, Divar, Gartevo and ONVIF
                    // devices, outside device-selection mode and on CBS trees; Device Info is
                    // offered for every device selection that reaches this view branch.
                    SetItemsVisible( ! hasVRM_NVR && ! hasDivar && ! hasGartevo && ! hasOnvif
                                     && targetDevices && ! m_tree.IsCBS, MenuItem.ShowNetworkSettingsDialog );

                    SetItemsVisible( true, MenuItem.DeviceInfo );

                    // Blink LED uses the same family exclusions plus the noBlink type list;
                    // Restart excludes the certificate-managed families, other selection modes and
                    // one further device type.
                    SetItemsVisible( !hasVRM_NVR && !hasDivar && !hasGartevo && !hasOnvif && targetDevices && !RcppTools.RcppUtil.ContainsDevice(devlist, noBlink),
                        MenuItem.BlinkPowerLed);

                    SetItemsVisible( ! hasCertificates && targetDevices != false && ! RcppTools.RcppUtil.ContainsDevice( devlist, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020009F6 ),
                        MenuItem.Reset);

                    // The entries in this block need exactly one selected device and all devices
                    // online. Show in Web Browser is offered when the first target's type is in
                    // ShowInBrowser, when the selection is camera-capable, or when no excluded
                    // family or listed type is present.
                    if ( devlist.Count == 1 & isOnline ) {
                        SetItemsVisible( targetDevices, MenuItem.Ping );
                        SetItemsVisible( (anyTarget != null && ShowInBrowser.Contains(anyTarget.Type))
                            || CameoCapable || ( ! hasVRM_NVR && ! hasDivar && ! hasGartevo
                            && ! RcppTools.RcppUtil.ContainsDevice( devlist, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020009F6, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000090, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020000FE ) ), MenuItem.ShowInWebBrowser);
                        // Settings in the browser follows a similar rule without the ShowInBrowser
                        // list, and its non-camera path also excludes storage manager family
                        // devices.
                        SetItemsVisible (CameoCapable || ( ! hasVRM_NVR && ! hasDivar && ! hasGartevo && anyTarget != null && ! anyTarget.IsStorageManagerFamily
                            && ! RcppTools.RcppUtil.ContainsDevice( devlist, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000090,
                            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000190, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000390,
                            (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000290, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020000FE ) ),
                            MenuItem.ShowSettingsInWebBrowser);

                        // VRM log export appears only for selections containing a VRM device; live
                        // video needs a sending first target outside the storage manager family
                        // and none of two listed types in the selection.
                        SetItemsVisible( hasVRM, MenuItem.ShowLogExportInWebBrowser);

                        SetItemsVisible( Resources.Devices.DeviceTools.IsSender( anyTarget ) && anyTarget != null && ! anyTarget.IsStorageManagerFamily
                            && ! RcppTools.RcppUtil.ContainsDevice( devlist, (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x02000090,
                                (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)0x020000FE ), MenuItem.ShowLiveVideoDialog );
                    }

                    // Firmware and update entries share the online, password and encryption gates
                    // and exclude VRM proxy and Gartevo but not Divar devices. Certificate and
                    // logo upload add their own capability checks, and the language model upload
                    // needs at least one device holding the IVA_Pro_Tunnel license.
                    if( isOnline && !inForcePassMode && encryptionPassed && !hasVRM_NVR && !hasGartevo && targetDevices ) {
                        SetItemsVisible( true, MenuItem.CheckForUpdates);
                        SetItemsVisible( true, MenuItem.UploadFirmware );
                        SetItemsVisible( devlist.IsPossibleUploadCertificate(), MenuItem.UploadCertificate );
                        SetItemsVisible( devlist.IsPossibleUploadStampingBitmap(), MenuItem.UploadStampingBitmap );
                        SetItemsVisible(deviceList.Any (d => d.HasLicense(Components.CBSLicensing.CBSLicensing.CBSLicenseType.IVA_Pro_Tunnel)), MenuItem.UploadLLM );
                    }

                    // Expert entries appear only in the Devices view with expert mode enabled in
                    // the settings; Expert itself is marked here because CheckSubMenu does not
                    // derive it.
                    if ( m_tree.ViewStyle == SCTreeView.ViewStyleEn.Devices && Settings.Settings.ExpertMode ) {
                        SetItemsVisible (true, MenuItem.Expert );
                        SetItemsVisible (true, MenuItem.ObjectBrowser );

                        // The default-settings and inspection entries need all devices online and
                        // no Divar or Gartevo device; telnet and debug entries exclude
                        // certificate-managed families and ONVIF. The logging entries follow the
                        // first target's device class, RCPP or ONVIF.
                        SetItemsVisible( ! ( hasDivar || hasGartevo ) && isOnline, MenuItem.DefaultSettings ,
                            MenuItem.DeviceValueViewer , MenuItem.WriteURLsToFile, MenuItem.SetToDefaults, MenuItem.SetToFactoryDefaults );

                        SetItemsVisible( !( hasCertificates || hasOnvif ), MenuItem.StartTelnetSession , MenuItem.StartWebTelnetSession, MenuItem.ShowDebugInfoInWebBrowser);

                        SetItemsVisible(anyTarget != null && anyTarget.DeviceClassType == Resources.Devices.DeviceClassType.Rcpp, MenuItem.WatchRcpPlusLogging, MenuItem.OpenRcpPlusLogFile, MenuItem.OpenRcpPlusLogFileConverted);
                        SetItemsVisible(anyTarget != null && anyTarget.DeviceClassType == Resources.Devices.DeviceClassType.Onvif, MenuItem.OpenOnvifLogFile);
                    }
                    else
                    {
                        // Outside expert mode, only ONVIF selections mark the default settings
                        // entries.
                        SetItemsVisible(hasOnvif, MenuItem.DefaultSettings, MenuItem.SetToDefaults, MenuItem.SetToFactoryDefaults);
                    }
                }
            } else { // rootnode or grouplevel
                // Root and group branch, also reached when any target is iSCSI or no device is
                // selected. maxDepth comes from GetLevelReferencedToCurrentDatabase(sn); New Group
                // is offered only while it is below 3, so 2 allows it and 3 does not.
                int maxDepth = m_tree.GetLevelReferencedToCurrentDatabase( sn );
                if (sn != null && sn.IsType(SCTreeNodeType.Group)) {

                    // Group nodes other than the virtualGroup type offer Select Group with Back Up
                    // and Restore, and explicitly hide Transfer and Replace.
                    if ( ! sn.IsType( virtualGroup ) ) {
                        SetItemsVisible( true, MenuItem.SelectGroup, MenuItem.SettingsDownload, MenuItem.SettingsUpload );
                        SetItemsVisible( false, MenuItem.SettingsDistribute, MenuItem.SettingsReplacement );
                    }

                    // Node types are tested in order and only the first match applies: the first
                    // type checked offers Add iSCSI System in the Devices view; the virtual
                    // devices root offers New Device and, in the editor, New Group; a pool offers
                    // Delete only when it is the single selected group and the configuration holds
                    // more than one pool, so the last pool cannot be deleted here; any other group
                    // except SSUnmanaged offers New Device, Delete and, in the editor, New Group
                    // and Rename.
                    if (sn.IsType( 0x1800u )) {
                        SetItemsVisible (m_tree.ViewStyle == SCTreeView.ViewStyleEn.Devices, MenuItem.AddiSCSISystem);
                    } else if ( sn.IsType(SCTreeNodeType.VirtualDevicesRootNode)) {

                        SetItemsVisible (m_tree.ViewStyle == SCTreeView.ViewStyleEn.DevicesEditor && maxDepth < 3, MenuItem.NewFolder);
                        SetItemsVisible (true, MenuItem.NewDevice);
                    } else if (sn.IsType(SCTreeNodeType.Pool)) {
                        // storage pool
                        SetItemsVisible( groups.Count == 1 && Systemconfig != null && Systemconfig.SCPoolCollection.Count > 1, MenuItem.Delete );
                    } else if (! sn.IsType( SCTreeNodeType.SSUnmanaged )) {
                        if ( m_tree.ViewStyle == SCTreeView.ViewStyleEn.DevicesEditor ) {
                            SetItemsVisible (maxDepth < 3, MenuItem.NewFolder);
                            SetItemsVisible (true, MenuItem.RenameFolder);
                        }
                        SetItemsVisible(!anyNode && m_tree.IsDbWritable, MenuItem.Delete);
                        SetItemsVisible (true, MenuItem.NewDevice);
                    }
                }

                // An iSCSI node in the Devices view offers Device Info and browser access, Delete
                // under the usual read-only and writability rules, and LUN Assignment only for an
                // IscsiNode with no busy LUNs.
                if ( m_tree.ViewStyle == SCTreeView.ViewStyleEn.Devices && sn != null && sn.IsType(SCTreeNodeType.iSCSI)) {
                    SetItemsVisible( true, MenuItem.DeviceInfo );
                    SetItemsVisible( sn is Ixdalin.StoreManagerUI.Storage.IscsiNode && !((Ixdalin.StoreManagerUI.Storage.IscsiNode)sn).HasBusyLuns(), MenuItem.LunAssignment );
                    SetItemsVisible( !anyNode && m_tree.IsDbWritable, MenuItem.Delete);
                    SetItemsVisible( true, MenuItem.ShowInWebBrowser );
                }
            }

            // Submenu parents are derived after all children are marked, so this call must stay
            // after the rules above and before the separator loop, which reads the parents it
            // records.
            CheckSubMenu();

            // A separator is shown when any entry of the group before it is recorded. Example: if
            // only Ping is recorded, the separator after the Blink LED group shows, while the one
            // after the New Group group stays hidden.
            foreach ( KeyValuePair<ToolStripSeparator, List<MenuItem>> s in m_separators ) {
                var visible = s.Value.Any(v => VisibleItems.IndexOf(v) != -1);

                s.Key.Visible = visible;
            }

            if (ContextMenuStrip != null)
            {
                ContextMenuStrip.Invalidate();
                ContextMenuStrip.ResumeLayout();
            }
            // Count of distinct recorded values, including any later hidden or never built; zero
            // when nothing was marked.
            return VisibleItems.Count;
        }

        /// <summary>
        /// Shows each submenu parent except Expert exactly when at least one of its direct children
        /// is recorded, overriding any earlier setting of that parent; DefaultSettings is thus
        /// decided from its two reset entries.
        /// </summary>
        private void CheckSubMenu()
        {
            // skip the debug submenue on the top level, the visiblity will checked by the structure tree self
            foreach (var item in SubStructure) {
                if ( item.Key == MenuItem.Expert )
                    continue;

                bool found = false;
                foreach (var menu in item.Value) {
                    var i = VisibleItems.IndexOf (menu.Item);
                    if ( i != -1 ) {
                        found = true;
                        break;
                    }
                }
                SetItemsVisible( found, item.Key);
            }
        }

        /// <summary>
        /// Creates or clears the separator map, then appends the top-level entries after any items
        /// already on the tree's strip.
        /// </summary>
        public void Init ()
        {
            if ( m_separators == null ) {
                m_separators = new Dictionary<ToolStripSeparator, List<MenuItem>>();
            }
            m_separators.Clear();

            AddItems(ContextMenuStrip.Items, Structure);
        }

        /// <summary>
        /// Appends the entries of one list to parent, recursing for submenus. items collects the
        /// values built since the last separator of this list and becomes that separator's group;
        /// each recursive call has its own list, so a separator inside a submenu groups only that
        /// submenu's entries. Example: Expert's first separator groups UseAsOnvif and UseAsRcpp.
        /// </summary>
        private void AddItems (ToolStripItemCollection parent, List<MenuEntry> menuItems)
        {
            bool hasEntries = false;
            var items = new List<MenuItem>();

            foreach (var menuItem in menuItems)
            {
                if (menuItem.Item == MenuItem.Separator)
                {
                    // A separator is emitted only after at least one built entry, which drops
                    // leading and repeated separators.
                    if ( hasEntries ) {
                        hasEntries = false;
                        var separator = new ToolStripSeparator();
                        parent.Add(separator);
                        m_separators.Add( separator, items );
                        items = new List<MenuItem>();
                    }
                    continue;
                }

                // HasFlag requires every flag of Mode to be present in VisibleOn; a filtered
                // parent also drops its whole submenu, since the recursion below is skipped.
                if ( ! menuItem.VisibleOn.HasFlag( Mode ) )
                    continue;

                hasEntries = true;

                // The value joins the group even when it is a submenu parent, so a visible parent
                // also keeps its separator visible.
                items.Add( menuItem.Item );
                var newitem = CreateItem(menuItem);
                m_items.Add(menuItem.Item, newitem);
                parent.Add(newitem);

                List<MenuEntry> subItems = null;
                // Children go into the new item's DropDownItems with their own separator groups.
                if ( SubStructure.TryGetValue( menuItem.Item, out subItems) ) {
                    AddItems(newitem.DropDownItems, subItems);
                    continue;
                }
            }
        }

        /// <summary>
        /// Click handler for every built item: ignores senders that are not menu items and tags
        /// that are not MenuEntry copies, and does nothing when no action was resolved.
        /// </summary>
        private void OnItemClicked (object sender, EventArgs e)
        {
            var clickedItem = sender as ToolStripMenuItem;
            if (clickedItem == null)
                return;

            var me = clickedItem.Tag as MenuEntry;
            if (me != null) {

                me.action?.Invoke();
            }
        }

        /// <summary>
        /// Translates a caption with the fixed context "TreeContextMenu"; static so the static
        /// Structure list and the field initializers can call it. Entries under Expert pass literal
        /// captions and are not translated.
        /// </summary>
        public static string tr (string text)
        {
            return Britetec.Translator.Translate( "TreeContextMenu", text);
        }
    }
}
